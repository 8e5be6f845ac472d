// stubs/Launcher does the host's part of Android here: it starts the app's MainLauncher activity as
// Android does (application context, OnCreate, OnResume) on a main thread that runs the message loop,
// and turns the lines typed on standard input into the user's touches (commands: see README).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Launcher
{
    public static class Program
    {
        public static void Main()
        {
            Looper.PrepareMainLooper();
            // Android picks the launcher activity from the manifest; here it is the first type in
            // the Solrano assembly whose ActivityAttribute has MainLauncher set.
            var type = Assembly.Load("Solrano").GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (Activity)Activator.CreateInstance(type);
            Looper.MainLooper.Post(_ =>
            {
                activity.PerformCreate(null);
                activity.PerformResume();
            }, null);
            new Thread(() =>
            {
                activity.ContentShown.Wait();
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0) continue;
                    if (words[0] == "wait")
                        Thread.Sleep(int.Parse(words[1]));
                    else
                        Looper.MainLooper.Send(_ => Run(activity, words), null);
                }
                Looper.MainLooper.Send(_ =>
                {
                    activity.PerformPause();
                    activity.PerformDestroy();
                }, null);
                Environment.Exit(0);
            }) { IsBackground = true }.Start();
            Looper.Loop();
        }

        private static void Run(Activity activity, string[] words)
        {
            View view = words.Length > 1 ? activity.FindViewById<View>(Resources.Find("id", words[1])) : null;
            switch (words[0])
            {
                case "tap": view.PerformClick(); break;
                case "touch": view.PerformTouch(float.Parse(words[2], CultureInfo.InvariantCulture)); break;
                case "seek": ((SeekBar)view).Seek(int.Parse(words[2])); break;
                case "screen": Print(activity.Window.DecorView, ""); break;
                case "back": activity.OnBackPressed(); break;
                case "pause": activity.PerformPause(); break;
                case "resume": activity.PerformResume(); break;
                default: Console.Error.WriteLine("unknown command: " + words[0]); break;
            }
        }

        private static void Print(View view, string indent)
        {
            string line = indent + view.GetType().Name + (view.Id != 0 ? " id=" + Resources.NameOf(view.Id) : "") + " " + view.Visibility.ToString().ToUpperInvariant();
            if (view is TextView text) line += " text=\"" + text.Text + "\"";
            if (view is ImageView image && image.ImageResource != 0) line += " image=" + Resources.NameOf(image.ImageResource);
            line += " alpha=" + view.Alpha.ToString(CultureInfo.InvariantCulture);
            if (view is ProgressBar bar) line += " progress=" + bar.Progress;
            if (view.TranslationY != 0) line += " translationY=" + view.TranslationY.ToString(CultureInfo.InvariantCulture);
            Console.WriteLine(line);
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    Print(group.GetChildAt(i), indent + "  ");
        }
    }
}
