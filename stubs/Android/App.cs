// Stand-in for Mono.Android (Android.App, Android.Content, Android.OS, Android.Runtime, Android.Util,
// Java.*): the activity lifecycle that stubs/Launcher drives, the application context, shared
// preferences kept under DEVICE_DATA, permissions answered from DEVICE_DENY, and the main thread's
// message loop. Not the Android platform: only the members that the app calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : Context
    {
        private static Application context;

        // The manifest's package, as Android gives it to every context of the app.
        public static Context Context => context ??= new Application();
    }

    public class Activity : Context
    {
        internal readonly ManualResetEventSlim ContentShown = new ManualResetEventSlim();

        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformDestroy() => OnDestroy();

        public void SetContentView(int layoutResID)
        {
            // Android inflates the layout and sizes it in a later layout pass; this stub reads the
            // .axml file beside the app and lays it out at once at the display size.
            Window.DecorView = LayoutInflater.Inflate(this, Resources.PathOf(layoutResID, ".axml"));
            Window.DecorView.Layout(0, 0, Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels);
            ContentShown.Set();
        }

        public T FindViewById<T>(int id) where T : View => (T)Window.DecorView?.FindViewById(id);

        /// <summary>
        /// Android runs the action at once when called on the UI thread; this stub always queues it
        /// on the main looper, even from that thread.
        /// </summary>
        public void RunOnUiThread(Action action) => Looper.MainLooper.Post(_ => action(), null);
    }

    public class Dialog
    {
        private readonly string text;

        public Dialog(string text) { this.text = text; }

        public void Show() => Console.WriteLine("dialog " + text);
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    public abstract class Context
    {
        private static readonly Resources resources = new Resources();
        private static string packageName;

        public string PackageName => packageName ??= (string)XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root.Attribute("package");
        public Resources Resources => resources;
        public Context ApplicationContext => Android.App.Application.Context;

        /// <summary>
        /// Android hands out one shared object per name, and its editor's changes stay unseen until
        /// commit; here each call rereads the file, and puts change reads before Commit.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);

        /// <summary>
        /// Android launches the matching activity; this stub only prints the action and data.
        /// </summary>
        public void StartActivity(Intent intent) => Console.WriteLine("intent " + intent.Action + " " + intent.Data);
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        bool Commit();
    }

    // One file of key=value lines a preferences name, in DEVICE_DATA.
    internal class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        private readonly string path;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public SharedPreferences(string name)
        {
            string dir = Environment.GetEnvironmentVariable("DEVICE_DATA") ?? Path.Combine(Path.GetTempPath(), "solrano-data");
            Directory.CreateDirectory(dir);
            path = Path.Combine(dir, name + ".prefs");
            if (File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    var kv = line.Split('=', 2);
                    values[kv[0]] = kv[1];
                }
            }
        }

        public int GetInt(string key, int defValue) => values.TryGetValue(key, out var v) ? int.Parse(v) : defValue;
        public bool GetBoolean(string key, bool defValue) => values.TryGetValue(key, out var v) ? bool.Parse(v) : defValue;
        public ISharedPreferencesEditor Edit() => this;

        public ISharedPreferencesEditor PutInt(string key, int value) { values[key] = value.ToString(); return this; }
        public ISharedPreferencesEditor PutBoolean(string key, bool value) { values[key] = value.ToString(); return this; }

        public bool Commit()
        {
            File.WriteAllLines(path, values.Select(kv => kv.Key + "=" + kv.Value));
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Content.Res
{
    // Resource ids and names come from the app's generated Resource class, found through its
    // ResourceDesigner attribute; the files from Resources/ beside the app.
    public class Resources
    {
        private static Dictionary<int, (string Type, string Name)> names;
        private static Dictionary<string, int> ids;

        /// <summary>
        /// Fixed at 1080×1920 here, whereas Android reports the device's real display size.
        /// </summary>
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920 };

        private static void Load()
        {
            if (names != null) return;
            names = new Dictionary<int, (string, string)>();
            ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Android.Runtime.ResourceDesignerAttribute attr in asm.GetCustomAttributes(typeof(Android.Runtime.ResourceDesignerAttribute), false))
                {
                    foreach (var type in asm.GetType(attr.FullName).GetNestedTypes())
                    {
                        foreach (var field in type.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                        {
                            int id = (int)field.GetValue(null);
                            names[id] = (type.Name.ToLowerInvariant(), field.Name);
                            ids[type.Name + "/" + field.Name] = id;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Android uses defPackage to choose the package; this stub ignores it and looks only at
        /// the app's own ids.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => Find(defType, name);

        /// <summary>
        /// Android picks the string for the current locale; this stub always reads the default
        /// values/Strings.xml.
        /// </summary>
        public string GetString(int id) => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "Strings.xml")).Root.Elements("string").First(e => (string)e.Attribute("name") == NameOf(id)).Value;

        internal static int Find(string type, string name)
        {
            Load();
            return ids.TryGetValue(type + "/" + name, out var id) ? id : 0;
        }

        internal static string NameOf(int id)
        {
            Load();
            return names.TryGetValue(id, out var n) ? n.Name : null;
        }

        internal static string PathOf(int id, string extension)
        {
            Load();
            return Path.Combine(AppContext.BaseDirectory, "Resources", names[id].Type, names[id].Name + extension);
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public interface IAttributeSet { }

    public static class Log
    {
        public static int Warn(string tag, string msg) { Console.Error.WriteLine("W/" + tag + ": " + msg); return 0; }
        public static int Error(string tag, string format, params object[] args) { Console.Error.WriteLine("E/" + tag + ": " + format + " " + string.Join(" ", args)); return 0; }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>
        /// Android kills the process with the given pid; this stub ignores pid and exits its own
        /// process.
        /// </summary>
        public static void KillProcess(int pid)
        {
            Console.WriteLine("killed");
            Environment.Exit(0);
        }
    }

    // The main thread's message loop; stubs/Launcher prepares it and runs it on the main thread.
    public sealed class Looper : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private Thread thread;

        public static Looper MainLooper { get; private set; }

        public static void PrepareMainLooper()
        {
            MainLooper = new Looper { thread = Thread.CurrentThread };
            SetSynchronizationContext(MainLooper);
        }

        public static void Loop()
        {
            foreach (var (callback, state) in MainLooper.queue.GetConsumingEnumerable())
                callback(state);
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == thread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string text;

        private Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        // Android renumbers library resources here; an app without libraries has nothing to do.
        public static void UpdateIdValues() { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }

    public static class Resource
    {
        public static class Attribute
        {
            public const int ProgressBarStyleHorizontal = 16842872;
            public const int SeekBarStyle = 16842875;
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        internal static readonly HashSet<string> Granted = new HashSet<string>();

        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission)
        {
            return Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
        }
    }
}

namespace Android.Support.V4.App
{
    using Android.Support.V4.Content;

    public static class ActivityCompat
    {
        /// <summary>
        /// Always false here; Android returns true after the user has denied the permission without
        /// choosing not to be asked again.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) => false;

        // The user answers on the main thread, after what is queued there: DEVICE_DENY names what is denied.
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            Looper.MainLooper.Post(_ =>
            {
                var denied = (Environment.GetEnvironmentVariable("DEVICE_DENY") ?? "").Split(',');
                var results = permissions.Select(p => denied.Contains(p) ? Android.Content.PM.Permission.Denied : Android.Content.PM.Permission.Granted).ToArray();
                for (int i = 0; i < permissions.Length; i++)
                {
                    Console.WriteLine("permission " + permissions[i] + (results[i] == Android.Content.PM.Permission.Granted ? " granted" : " denied"));
                    if (results[i] == Android.Content.PM.Permission.Granted)
                        ContextCompat.Granted.Add(permissions[i]);
                }
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
            }, null);
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class Snackbar
    {
        public const int LengthIndefinite = -2;

        private readonly string text;

        private Snackbar(string text) { this.text = text; }

        public static Snackbar Make(View view, int resId, int duration) => new Snackbar(view.Context.Resources.GetString(resId));
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(text);

        /// <summary>
        /// The listener is dropped here, so the action never runs; Android shows an action button
        /// that calls it.
        /// </summary>
        public Snackbar SetAction(int resId, Action<View> listener) => this;

        public void Show() => Console.WriteLine("snackbar " + text);
    }
}

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Empty here; in Xamarin.Android, Dispose releases the reference to the Java object.
        /// </summary>
        public void Dispose() { }
    }
}

namespace Java.Util
{
    public class Locale
    {
        // The device language follows the process's culture (LANG); none for the invariant culture.
        public static Locale Default => new Locale { Language = CultureInfo.CurrentUICulture.Name.Split('-')[0] };

        public string Language { get; private set; }
    }
}
