/*
 * An Android activity that shows the back-camera preview with face detection, listens to the
 * microphone, splits each audio block's spectrum into 32 bars, and plays the chosen animal's sound
 * when a face is tracked and one chosen bar rises above a user-set threshold. Start-up runs in
 * order: OnCreate sets the translation culture and initialises the permission and Forms plugins;
 * the first OnResume keeps asking for camera and microphone permission until both are granted,
 * then builds the UI, the ad strip and the camera source, and starts the audio loop. The selected
 * animal's frames, scale, offsets and current frame index live in static fields that the audio
 * loop and other classes share. While a sound plays, CurrentFaceFrameIndex steps through the
 * animal's frames over half a second and is then reset to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.App;
using System.Diagnostics;
using Android.OS;
using Android.Support.V7.App;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Media;
using Android.Gms.Vision;
using Android;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.Design.Widget;
using LiveCam.Droid;
using Android.Gms.Common;
using Android.Gms.Vision.Faces;
using static Android.Gms.Vision.MultiProcessor;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Threading;
using Ads;
using Multilingual;
using Android.Support.V7.Widget;

namespace Solrano
{
    /// <summary>
    /// Portrait-only launcher activity without an action bar; it implements IFactory so the face
    /// MultiProcessor built in CreateCameraSource can ask it for a tracker.
    /// </summary>
    [Activity(Label = "Sylalio", MainLauncher = true, Icon = "@drawable/icon", Theme = "@style/Theme.AppCompat.NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity, IFactory
    {
        public static string GreetingsText { get; set; }

        /// <summary>
        /// Collects every AppCompatTextView and AppCompatButton under the given group and replaces
        /// each one's text with its GetTranslation result, so the layout's fixed strings show in
        /// the current culture.
        /// </summary>
        private void TranslateIt(ViewGroup frmGotIt)
        {
            List<AppCompatTextView> tvs = new List<AppCompatTextView>();
            GetAllViewsByTypeRecurs<AppCompatTextView>(frmGotIt, tvs);
            tvs.ForEach(tv => {
                tv.Text = tv.Text.GetTranslation();
            });
            List<AppCompatButton> btns = new List<AppCompatButton>();
            GetAllViewsByTypeRecurs<AppCompatButton>(frmGotIt, btns);
            btns.ForEach(tv => {
                tv.Text = tv.Text.GetTranslation();
            });
        }

        /// <summary>
        /// Depth-first walk that appends children whose runtime type is exactly T; subclasses of T
        /// are not collected, and the search descends only into children that are not themselves T.
        /// </summary>
        void GetAllViewsByTypeRecurs<T>(ViewGroup parent, List<T> list)
        {
            for (var i = 0; i < parent.ChildCount; i++)
            {
                var child = parent.GetChildAt(i);
                // Exact type comparison rather than an is-check, so a view whose class derives
                // from T is skipped.
                if (child.GetType() == typeof(T))
                {
                    list.Add((T)Convert.ChangeType(child, typeof(T)));
                }
                else if(child.GetType().IsSubclassOf(typeof(ViewGroup))==true){
                    // Both the recursive call and the caller share one list, so results from
                    // nested groups gather in visit order.
                    GetAllViewsByTypeRecurs<T>((ViewGroup)child, list);
                }
            }
        }

        /// <summary>
        /// After the default back handling the whole process is killed, so the app does not linger
        /// in the background.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            KillApp();
        }

        /// <summary>
        /// Ends the process at once; the Activity lifecycle methods such as OnPause do not get a
        /// chance to run afterwards.
        /// </summary>
        private void KillApp()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        /// <summary>
        /// Fills the "try my apps" strip from one random ad: translated label, translated app name,
        /// and an image found by resource name. Tapping the image or the text strip opens the ad's
        /// store page and kills this process, and after 15 seconds both are hidden.
        /// </summary>
        private void SetTryMyApps()
        {
            Ads.Ad ad = Ads.Source.GetRndAd();
            TextView tvTry = FindViewById<TextView>(Resource.Id.tvTry);
            tvTry.Text = tvTry.Text.GetTranslation();
            TextView tvName = FindViewById<TextView>(Resource.Id.tvName);
            tvName.Text = ad.Name.GetTranslation();

            ImageButton imgTry = FindViewById<ImageButton>(Resource.Id.imgTry);
            // The drawable is looked up by the image file name without its extension, lower-cased;
            // for example "Foo.png" becomes "foo", which Resources.GetIdentifier then resolves in
            // the drawable folder of this package.
            string src = ad.ImageName.Split('.')[0].ToLower();
            int resID = Resources.GetIdentifier(src, "drawable", PackageName);
            imgTry.SetImageResource(resID);
            // The ad's Url is appended as the package id of the store listing; the process is
            // killed right after the view intent is started.
            imgTry.Click += delegate (object s, EventArgs e) {
                Android.Net.Uri uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + ad.Url);
                Intent intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
                KillApp();
            };
            LinearLayout slTryText = FindViewById<LinearLayout>(Resource.Id.slTryText);
            slTryText.Click += delegate (object s, EventArgs e) {
                Android.Net.Uri uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + ad.Url);
                Intent intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
                KillApp();
            };

            // A one-shot timer: the 15000 ms due time fires once and Timeout.Infinite disables
            // repeats. Its callback runs on a pool thread, so it hides the views through
            // RunOnUiThread.
            System.Threading.Timer myTimer = new System.Threading.Timer( 
                new TimerCallback(delegate (object s) {
                    RunOnUiThread(new Action(() => {
                        slTryText.Visibility = ViewStates.Invisible;
                        imgTry.Visibility = ViewStates.Invisible;
                    }));
                }), 
                null, 15000, Timeout.Infinite);
        }

        /// <summary>
        /// Returns true only when the permission ends up Granted, requesting it if the first check
        /// says otherwise. A definite refusal kills the process, while Unknown or any exception
        /// returns false, which makes the loops in OnResume ask again.
        /// </summary>
        private async Task<bool> IsPermissions(Permission perms)
        {
            bool bret = false;

            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(perms).ConfigureAwait(true);

                // Only asks the user when the permission is not already granted; the result map
                // may lack the key, in which case the earlier status is kept.
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { perms }).ConfigureAwait(true);
                    if (results.ContainsKey(perms))
                        status = results[perms];
                }

                if (status == PermissionStatus.Granted)
                {
                    bret = true;
                }
                else if (status != PermissionStatus.Unknown)
                {
                    // Any status other than Granted or Unknown ends the app, posted through
                    // Xamarin.Forms onto the main thread.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => 
                    {
                        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                    });
                }
            }
            catch (Exception)
            {
            }


            return bret;
        }

        /// <summary>
        /// Hands the result to the permissions plugin first so its pending RequestPermissionsAsync
        /// task completes, which lets the awaits in IsPermissions and the loops in OnResume
        /// continue.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private Bundle _savedInstanceState;

        /// <summary>
        /// Only prepares culture and plugins; the layout is not set here but on the first OnResume,
        /// after permissions are granted. Any exception during start-up is swallowed.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // Passes the thread's UI culture and the device locale language so that later
                // GetTranslation calls in TranslateIt and SetTryMyApps use them.
                TranslateExtension.SetCultureInfoFromOnCreate(
                    System.Threading.Thread.CurrentThread.CurrentUICulture,
                    Java.Util.Locale.Default.Language);

                Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);
                Xamarin.Forms.Forms.Init(this, savedInstanceState);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Makes the given animal button the selected one. It greys and disposes the previous
        /// choice, saves the new id, copies that animal's name, frame count, sound, rate range and
        /// face geometry into the static fields, highlights its button, then loads its face frames.
        /// Any failure is swallowed, leaving whatever state was reached.
        /// </summary>
        private void SetSelectedAnimal(int animalButtonId)
        {
            // Reselecting the current animal does nothing, so its bitmaps are not reloaded.
            if (animalButtonId == SelectedAnimalButtonId) return;
            try
            {
                int drawableAnimalId = 0;

                // On the first call SelectedAnimalButtonId is still 0, so there is no previous
                // button to revert and no bitmaps to dispose.
                if (SelectedAnimalButtonId != 0)
                {
                    switch (SelectedAnimalButtonId)
                    {
                        case Resource.Id.imgAnimalCat:
                            FindViewById<ImageButton>(SelectedAnimalButtonId).SetImageResource(Resource.Drawable.CatAvatarNoSel);
                            FindViewById<ImageButton>(SelectedAnimalButtonId).Alpha = 0.7f;

                            break;
                        case Resource.Id.imgAnimalDog:
                            FindViewById<ImageButton>(SelectedAnimalButtonId).SetImageResource(Resource.Drawable.DogAvatarNoSel);
                            FindViewById<ImageButton>(SelectedAnimalButtonId).Alpha = 0.7f;
                            break;
                        case Resource.Id.imgAnimalDuck:
                            FindViewById<ImageButton>(SelectedAnimalButtonId).SetImageResource(Resource.Drawable.DuckAvatarNoSel);
                            FindViewById<ImageButton>(SelectedAnimalButtonId).Alpha = 0.7f;
                            break;
                        case Resource.Id.imgAnimalGoat:
                            FindViewById<ImageButton>(SelectedAnimalButtonId).SetImageResource(Resource.Drawable.GoatAvatarNoSel);
                            FindViewById<ImageButton>(SelectedAnimalButtonId).Alpha = 0.7f;
                            break;
                        default:
                            break;
                    }
                    // The old frames are disposed before the new set is loaded at the end of this
                    // method, so only one animal's bitmaps are held at a time.
                    for (int i = 0; i < SelectedAnimalFaceBitmaps.Length; i++)
                    {
                        SelectedAnimalFaceBitmaps[i].Dispose();
                    }
                }
                // The frame index is reset so the new animal's animation starts at frame 0 and
                // never points past a shorter frame set, for example from the cat's 14 frames down
                // to the dog's 8.
                SelectedAnimalButtonId = animalButtonId;
                CurrentFaceFrameIndex = 0;

                // The button view id is persisted under "SelectedAnimalDrawableId" and read back
                // in SetupUI, with the cat as the default.
                ISharedPreferences prefs = GetSharedPreferences(PREF_ID, 
                    FileCreationMode.Private);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutInt("SelectedAnimalDrawableId", SelectedAnimalButtonId);
                editor.Commit();

                    // Each case loads one animal's settings from the constants below;
                    // SelectedAnimalSound takes the SoundPool id loaded in SetupUI, so sounds must
                    // be loaded before this runs.
                    switch (SelectedAnimalButtonId)
                {
                    case Resource.Id.imgAnimalCat:
                        SelectedAnimalName = CAT_NAME;
                        SelectedAnimalFramesCount = CAT_FACE_FRAMES_COUNT;

                        SelectedAnimalSoundRateMin = MEOW_RATE_MIN;
                        SelectedAnimalSoundRateMax = MEOW_RATE_MAX;
                        drawableAnimalId = Resource.Drawable.CatAvatar;
                        SelectedAnimalSound = Meow;

                        SelectedAnimalFaceScale = CAT_FACE_SCALE;
                        SelectedAnimalFaceOffsetX = CAT_FACE_OFFSET_X;
                        SelectedAnimalFaceOffsetY = CAT_FACE_OFFSET_Y;

                        break;
                    case Resource.Id.imgAnimalDog:
                        SelectedAnimalName = DOG_NAME;
                        SelectedAnimalFramesCount = DOG_FACE_FRAMES_COUNT;

                        SelectedAnimalSoundRateMin = BARK_RATE_MIN;
                        SelectedAnimalSoundRateMax = BARK_RATE_MAX;
                        drawableAnimalId = Resource.Drawable.DogAvatar;
                        SelectedAnimalSound = Bark;

                        SelectedAnimalFaceScale = DOG_FACE_SCALE;
                        SelectedAnimalFaceOffsetX = DOG_FACE_OFFSET_X;
                        SelectedAnimalFaceOffsetY = DOG_FACE_OFFSET_Y;

                        break;
                    case Resource.Id.imgAnimalDuck:
                        SelectedAnimalName = DUCK_NAME;
                        SelectedAnimalFramesCount = DUCK_FACE_FRAMES_COUNT;

                        SelectedAnimalSoundRateMin = QUACK_RATE_MIN;
                        SelectedAnimalSoundRateMax = QUACK_RATE_MAX;
                        drawableAnimalId = Resource.Drawable.DuckAvatar;
                        SelectedAnimalSound = Quack;

                        SelectedAnimalFaceScale = DUCK_FACE_SCALE;
                        SelectedAnimalFaceOffsetX = DUCK_FACE_OFFSET_X;
                        SelectedAnimalFaceOffsetY = DUCK_FACE_OFFSET_Y;

                        break;
                    case Resource.Id.imgAnimalGoat:
                        SelectedAnimalName = GOAT_NAME;
                        SelectedAnimalFramesCount = GOAT_FACE_FRAMES_COUNT;

                        SelectedAnimalSoundRateMin = BAA_RATE_MIN;
                        SelectedAnimalSoundRateMax = BAA_RATE_MAX;
                        drawableAnimalId = Resource.Drawable.GoatAvatar;
                        SelectedAnimalSound = Baa;

                        SelectedAnimalFaceScale = GOAT_FACE_SCALE;
                        SelectedAnimalFaceOffsetX = GOAT_FACE_OFFSET_X;
                        SelectedAnimalFaceOffsetY = GOAT_FACE_OFFSET_Y;

                        break;
                    // An unknown id changes none of the animal fields and leaves drawableAnimalId
                    // at 0.
                    default:
                        break;
                }

                // The chosen button gets its selected avatar at full opacity, against the 0.7
                // alpha given to buttons that are no longer selected.
                ImageButton btn = FindViewById<ImageButton>(SelectedAnimalButtonId);
                btn.SetImageResource(drawableAnimalId);
                btn.Alpha = 1;

                // A null result here means loading failed; the previous frames have already been
                // disposed.
                SelectedAnimalFaceBitmaps = GetSelectedAnimalFaces();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Name of the private preferences file that holds the selected animal, threshold, bar
        /// index and help flag.
        /// </summary>
        private const string PREF_ID = "Solrano";

        /// <summary>
        /// Resource id of the selected animal's button, or 0 before the first selection; it also
        /// acts as the animal's key in the switches.
        /// </summary>
        private int SelectedAnimalButtonId;
        /// <summary>
        /// Frames of the selected animal's face, indexed by CurrentFaceFrameIndex; replaced as a
        /// whole by GetSelectedAnimalFaces.
        /// </summary>
        public static Android.Graphics.Bitmap[] SelectedAnimalFaceBitmaps;
        public static string SelectedAnimalName;
        private static int SelectedAnimalFramesCount;
        private static int SelectedAnimalSound;
        private static float SelectedAnimalSoundRateMin;
        private static float SelectedAnimalSoundRateMax;
        private static float SelectedAnimalSoundRateStep;
        public static float SelectedAnimalFaceScale;
        public static float SelectedAnimalFaceOffsetX;
        public static float SelectedAnimalFaceOffsetY;
        public static Android.Graphics.Rect rectSelectedAnimalFaceSrc;

        /// <summary>
        /// Which face frame to show: set by the audio loop from the elapsed share of the sound
        /// time, and reset to 0 when a sound ends or the animal changes.
        /// </summary>
        public static int CurrentFaceFrameIndex = 0;

        /// <summary>
        /// Loads the selected animal's frames by reflecting over the generated Resource.Drawable
        /// class for fields named prefix plus index, for example "cat0" to "cat13" for the 14 cat
        /// frames, or "Goat0" to "Goat13". It also records the first frame's full size as the
        /// source rectangle.
        /// </summary>
        private static Android.Graphics.Bitmap[] GetSelectedAnimalFaces()
        {
            try
            {
                Android.Graphics.Bitmap[] faces = new Android.Graphics.Bitmap[SelectedAnimalFramesCount];
                for (int i = 0; i < SelectedAnimalFramesCount; i++)
                {
                    // The prefix is case-sensitive, so "Goat" and "Duck" must match the
                    // capitalised drawable names while "cat" and "dog" match lower-case ones.
                    System.Reflection.FieldInfo field = typeof(Resource.Drawable).GetField(SelectedAnimalName + i);
                    int drawableId = (int)field.GetValue(null);
                    faces[i] = BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, drawableId);
                }
                // All frames are assumed to share the first frame's size; with a frame count of 0
                // this line throws and the method returns null.
                rectSelectedAnimalFaceSrc = new Rect(0, 0, faces[0].Width, faces[0].Height);
                return faces;
            }
            catch (Exception e)
            {
                // A missing field or a failed decode gives null, not a partial array.
                return null;
            }
        }

        /// <summary>
        /// Running while a sound is playing; its elapsed time drives both the stop after
        /// tsAnimalSound and the frame index.
        /// </summary>
        private Stopwatch swAnimalSound = new Stopwatch();
        private Random rnd = new Random();

        /// <summary>
        /// How long each animal sound plays and how long one pass through the face frames takes.
        /// </summary>
        private TimeSpan tsAnimalSound = TimeSpan.FromSeconds(0.5);
        private float MeowTestValue = 0.85f;
        private const float MEOW_RATE_MIN = 0.85f;
        private const float MEOW_RATE_MAX = 1.25f;
        private const float MEOW_TEST_RATE_STEP = 0.1f;
        /// <summary>
        /// Pixel height of one equaliser row, used to turn a touch Y into a bar offset and to place
        /// the threshold bar.
        /// </summary>
        private int EqulizerProgressBarHeight = 48;

        /// <summary>
        /// Cat settings: resource prefix, frame count and face scale; its face is not offset in
        /// either direction.
        /// </summary>
        private const string CAT_NAME = "cat";
        private const int CAT_FACE_FRAMES_COUNT = 14;
        private const float CAT_FACE_SCALE = 1.9f;
        private const float CAT_FACE_OFFSET_X = 0;
        private const float CAT_FACE_OFFSET_Y = 0;

        private TimeSpan tsBark1 = TimeSpan.FromSeconds(0.5);
        private float BarkTestValue = 0.7f;
        private const float BARK_RATE_MIN = 0.7f;
        private const float BARK_RATE_MAX = 1.3f;
        private const float BARK_TEST_RATE_STEP = 0.15f;

        private const string DOG_NAME = "dog";
        private const int DOG_FACE_FRAMES_COUNT = 8;
        private const float DOG_FACE_SCALE = 1.45f;
        private const float DOG_FACE_OFFSET_X = 0.08f;
        private const float DOG_FACE_OFFSET_Y = 0;

        private float BaaTestValue = 0.9f;
        private const float BAA_RATE_MIN = 0.9f;
        private const float BAA_RATE_MAX = 1.5999999f;
        private const float BAA_TEST_RATE_STEP = 0.2f;

        private const string GOAT_NAME = "Goat";
        private const int GOAT_FACE_FRAMES_COUNT = 14;
        private const float GOAT_FACE_SCALE = 1.5f;
        private const float GOAT_FACE_OFFSET_X = -0.01f;
        private const float GOAT_FACE_OFFSET_Y = 0.05f;

        private float QuackTestValue = 0.8f;
        private const float QUACK_RATE_MIN = 0.8f;
        private const float QUACK_RATE_MAX = 1.3f;
        private const float QUACK_TEST_RATE_STEP = 0.1f;

        private const string DUCK_NAME = "Duck";
        private const int DUCK_FACE_FRAMES_COUNT = 8;
        private const float DUCK_FACE_SCALE = 1.35f;
        private const float DUCK_FACE_OFFSET_X = 0.05f;
        private const float DUCK_FACE_OFFSET_Y = 0.05f;

        /// <summary>
        /// Created with at most one stream, so starting a new sound can take the place of one still
        /// playing.
        /// </summary>
        static SoundPool sp;
        private int Meow;
        private int Bark;
        private int Quack;
        private int Baa;
        /// <summary>
        /// Stream id returned by the last Play call, used to stop that sound once its time is up.
        /// </summary>
        private int AnimalSoundStream;

        SeekBar barThreshold;
        /// <summary>
        /// Index of the spectrum bar compared against the threshold; 6 by default and restored from
        /// preferences in SetupUI.
        /// </summary>
        private int ThresholdEqulizerBarInx = 6;
        /// <summary>
        /// Number of spectrum bars; it matches the 32 entries of ThisSpectrumBarsMaxIndex.
        /// </summary>
        private int _NumOfBars = 32;

        /// <summary>
        /// Layout progress bars that show spectrum bars 5, 6 and 7.
        /// </summary>
        ProgressBar Equlizer5;
        ProgressBar Equlizer6;
        ProgressBar Equlizer7;

        private FrameLayout Equlizer;
        private FrameLayout frmGotIt;

        /// <summary>
        /// Separates the one-time set-up on the first resume from the plain restart done on later
        /// resumes.
        /// </summary>
        private bool IsFirstOnResume = true;

        /// <summary>
        /// On the first resume it waits until camera and then microphone permission are granted,
        /// repeating each request, then builds the UI and ad strip and starts camera and audio.
        /// Later resumes only restart the camera and audio, and only once an audio recorder has
        /// been made.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            // OnPause stops the preview and releases the recorder, so this restart path builds a
            // new recorder through StartCameraSource.
            if (!IsFirstOnResume)
            {
                if (audioRecorder != null)
                    StartCameraSource();
                return;
            }
            IsFirstOnResume = false;

            // Each request repeats until granted; a definite denial ends the process inside
            // IsPermissions instead of looping.
            bool bCameraPerm = false;
            do
            {
                bCameraPerm = await IsPermissions(Permission.Camera);
            } while (bCameraPerm == false);

            bool bMicrophonePerm = false;
            do
            {
                bMicrophonePerm = await IsPermissions(Permission.Microphone);
            } while (bMicrophonePerm == false);

            // Must run before StartCameraSource because it sets the preview, the overlay and the
            // camera source that the start uses.
            SetupUI();

            SetTryMyApps();

            StartCameraSource();
        }

        private void CreateEqulizerBars()
        {

            barThreshold = new SeekBar(this, null,
                Android.Resource.Attribute.SeekBarStyle);
            barThreshold.Visibility = ViewStates.Visible;
            barThreshold.SetBackgroundColor(Color.Argb(90, 255, 0, 0));
            ISharedPreferences prefs = GetSharedPreferences(PREF_ID,
                                FileCreationMode.Private);
            barThreshold.Progress = prefs.GetInt("ThresholdSeekBarProgress", 50);
            barThreshold.Rotation = -90;
            barThreshold.TranslationX = -530 + 34 * ThresholdEqulizerBarInx;
            barThreshold.TranslationY = -570;
            FrameLayout.LayoutParams barParams = new FrameLayout.LayoutParams(
                 FrameLayout.LayoutParams.MatchParent,
                 FrameLayout.LayoutParams.WrapContent);
            barParams.Gravity = GravityFlags.Bottom;
            barThreshold.LayoutParameters = barParams;
            barThreshold.ProgressChanged += delegate (object s, SeekBar.ProgressChangedEventArgs e)
            {
                ISharedPreferences prefs2 = GetSharedPreferences(PREF_ID,
                                FileCreationMode.Private);
                ISharedPreferencesEditor editor = prefs2.Edit();
                editor.PutInt("ThresholdSeekBarProgress", e.Progress);
                editor.Commit();
            };

            int barPosition = -530;
            int Progress = 3;
            for (int i = 0; i < _NumOfBars; i++)
            {
                ProgressBar Equlizer = new ProgressBar(this, null,
                    Android.Resource.Attribute.ProgressBarStyleHorizontal);
                Equlizer.Visibility = ViewStates.Visible;
                Equlizer.SetBackgroundColor(Color.Transparent);
                Equlizer.Progress = Progress*(i + 1);
                Equlizer.Rotation = -90;
                Equlizer.TranslationX = barPosition;
                Equlizer.TranslationY = -570;
                Equlizer.Clickable = false;
                FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(
                 FrameLayout.LayoutParams.MatchParent,
                 FrameLayout.LayoutParams.WrapContent);
                layoutParams.Gravity = GravityFlags.Bottom;

                Equlizer.LayoutParameters = layoutParams;
                barPosition += 34;
            }
        }

        /// <summary>
        /// Inflates the main layout and wires it up: the equaliser panel, help overlay, animal
        /// buttons, threshold seek bar, the three visible spectrum bars and the sound pool. It then
        /// restores the saved animal and creates the camera source. Any exception is swallowed, so
        /// a failure part-way leaves later fields unset.
        /// </summary>
        private void SetupUI()
        {
            try
            {
                // Setting the content view first is required; every FindViewById below looks in
                // this layout.
                SetContentView(Resource.Layout.Main);

                ISharedPreferences prefs = GetSharedPreferences(PREF_ID, FileCreationMode.Private);

                Window.AddFlags(WindowManagerFlags.Fullscreen);
                mPreview = FindViewById<CameraSourcePreview>(Resource.Id.preview);
                mGraphicOverlay = FindViewById<GraphicOverlay>(Resource.Id.faceOverlay);

                Equlizer = FindViewById<FrameLayout>(Resource.Id.Equlizer);
                // Touching the equaliser panel moves the threshold bar to the touched row and
                // chooses which spectrum bar is tested. For example, a touch at Y 130 gives offset
                // 130 / 48 = 2 in integer division, TranslationY 96 and bar index 7.
                Equlizer.Touch += delegate (object s, View.TouchEventArgs e)
                {
                    if (e.Event.Action == MotionEventActions.Down)
                    {
                        float touchY = e.Event.GetY();
                        // The touch Y is truncated to an int before dividing, so the result is a
                        // whole row number.
                        int barOffset = (int)touchY / EqulizerProgressBarHeight;
                        barThreshold.TranslationY = barOffset * EqulizerProgressBarHeight;
                        ThresholdEqulizerBarInx = 5 + barOffset;
                        ISharedPreferences prefs2 = GetSharedPreferences(PREF_ID,
                                FileCreationMode.Private);
                        ISharedPreferencesEditor editor = prefs2.Edit();
                        editor.PutInt("ThresholdEqulizerBarInx", ThresholdEqulizerBarInx);
                        editor.Commit();
                    }
                };

                // The help overlay's texts are translated once at set-up.
                frmGotIt = FindViewById<FrameLayout>(Resource.Id.frmHowToUse);
                TranslateIt(frmGotIt);

                ImageButton imgHelp = FindViewById<ImageButton>(Resource.Id.imgHelp);
                imgHelp.Click += delegate (object s, EventArgs e)
                {
                    frmGotIt.Visibility = frmGotIt.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
                };

                Button btnGotIt = FindViewById<Button>(Resource.Id.btnGotIt);
                // Pressing the help dismiss button stores "GotIt" so the overlay no longer opens
                // on start-up; the help button can still toggle it.
                btnGotIt.Click += delegate (object s, EventArgs e)
                {
                    ISharedPreferences prefs2 = GetSharedPreferences(PREF_ID,
                                FileCreationMode.Private);
                    ISharedPreferencesEditor editor = prefs2.Edit();
                    editor.PutBoolean("GotIt", true);
                    editor.Commit();

                    frmGotIt.Visibility = ViewStates.Gone;
                };

                prefs = GetSharedPreferences(PREF_ID, FileCreationMode.Private);
                // The help overlay shows on start-up until the user has once pressed the dismiss
                // button.
                if (!prefs.GetBoolean("GotIt", false))
                {
                    frmGotIt.Visibility = ViewStates.Visible;
                }

                ImageButton btnCat = FindViewById<ImageButton>(Resource.Id.imgAnimalCat);
                // Tapping the animal that is already selected toggles the equaliser panel; tapping
                // another one selects it.
                btnCat.Click += delegate (object s, EventArgs e)
                {
                    if (SelectedAnimalButtonId == Resource.Id.imgAnimalCat)
                        Equlizer.Visibility = Equlizer.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
                    else
                        SetSelectedAnimal(Resource.Id.imgAnimalCat);
                };

                ImageButton btnDog = FindViewById<ImageButton>(Resource.Id.imgAnimalDog);
                btnDog.Click += delegate (object s, EventArgs e)
                {
                    if (SelectedAnimalButtonId == Resource.Id.imgAnimalDog)
                        Equlizer.Visibility = Equlizer.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
                    else
                        SetSelectedAnimal(Resource.Id.imgAnimalDog);
                };

                ImageButton btnDuck = FindViewById<ImageButton>(Resource.Id.imgAnimalDuck);
                btnDuck.Click += delegate (object s, EventArgs e)
                {
                    if (SelectedAnimalButtonId == Resource.Id.imgAnimalDuck)
                        Equlizer.Visibility = Equlizer.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
                    else
                        SetSelectedAnimal(Resource.Id.imgAnimalDuck);
                };

                ImageButton btnGoat = FindViewById<ImageButton>(Resource.Id.imgAnimalGoat);
                btnGoat.Click += delegate (object s, EventArgs e)
                {
                    if (SelectedAnimalButtonId == Resource.Id.imgAnimalGoat)
                        Equlizer.Visibility = Equlizer.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
                    else
                        SetSelectedAnimal(Resource.Id.imgAnimalGoat);
                };

                // The seek bar's progress is the level a spectrum bar must exceed to trigger a
                // sound, restored with 50 as default and saved on every change.
                barThreshold = FindViewById<SeekBar>(Resource.Id.barThreshold);
                barThreshold.Progress = GetSharedPreferences(PREF_ID,
                                FileCreationMode.Private).GetInt("ThresholdSeekBarProgress", 50);
                barThreshold.ProgressChanged += delegate (object s, SeekBar.ProgressChangedEventArgs e)
                {
                    ISharedPreferences prefs2 = GetSharedPreferences(PREF_ID,
                                FileCreationMode.Private);
                    ISharedPreferencesEditor editor = prefs2.Edit();
                    editor.PutInt("ThresholdSeekBarProgress", e.Progress);
                    editor.Commit();
                };

                Equlizer5 = FindViewById<ProgressBar>(Resource.Id.Equlizer5);
                Equlizer6 = FindViewById<ProgressBar>(Resource.Id.Equlizer6);
                Equlizer7 = FindViewById<ProgressBar>(Resource.Id.Equlizer7);

                prefs = base.GetSharedPreferences(PREF_ID, FileCreationMode.Private);
                // Inverse of the touch mapping: the saved index 6 puts the bar at (6 - 5) * 48 =
                // 48 pixels, so index 5 is the top row.
                ThresholdEqulizerBarInx = prefs.GetInt("ThresholdEqulizerBarInx", 6);
                barThreshold.TranslationY = (ThresholdEqulizerBarInx - 5) * EqulizerProgressBarHeight;

                try
                {
                    // The four sounds are loaded before SetSelectedAnimal runs, because it copies
                    // one of these sound ids into SelectedAnimalSound.
                    sp = new SoundPool(1, Stream.NotificationDefault, 1);

                    Meow = sp.Load(this, Resource.Raw.meow, 1);
                    Bark = sp.Load(this, Resource.Raw.bark, 1);
                    Baa = sp.Load(this, Resource.Raw.baa, 1);
                    Quack = sp.Load(this, Resource.Raw.quack, 1);
                }
                catch (Exception)
                {
                    throw;
                }

                // Restores the saved animal button, or the cat on first run; this also loads its
                // face frames.
                SetSelectedAnimal(GetSharedPreferences(PREF_ID,
                                FileCreationMode.Private).GetInt("SelectedAnimalDrawableId", Resource.Id.imgAnimalCat));

                //check if we have camera permission
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted)
                {
                    //we have permission so prepare the camerasource
                    CreateCameraSource();
                }
                else
                {
                    //we don't have permission so prompt the user
                    RequestCameraPermission();
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Stopping the preview and releasing the recorder ends the audio loop at its next check of
        /// RecordingState; both are rebuilt in OnResume.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            mPreview?.Stop();
            audioRecorder?.Release();
        }

        /// <summary>
        /// The camera source is kept across pauses and only released when the activity is
        /// destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            mCameraSource?.Release();
        }


        private static readonly string TAG = "FaceTracker";

        private CameraSource mCameraSource = null;
        private CameraSourcePreview mPreview;
        private GraphicOverlay mGraphicOverlay;

        /// <summary>
        /// Request code for the Play services error dialog shown in StartCameraSource.
        /// </summary>
        private static readonly int RC_HANDLE_GMS = 9001;
        // permission request codes need to be < 256
        private static readonly int RC_HANDLE_CAMERA_PERM = 2;
        private static readonly int RC_HANDLE_AUDIO_PERM = 3;

        /// <summary>
        /// Asks for camera permission straight away, or first shows an indefinite snackbar with the
        /// rationale and an OK action when Android says one should be shown. Results come back
        /// through OnRequestPermissionsResult with code 2.
        /// </summary>
        private void RequestCameraPermission()
        {
            Log.Warn(TAG, "Camera permission is not granted. Requesting permission");

            var permissions = new string[] { Android.Manifest.Permission.Camera };

            // Without a needed rationale the system dialog is requested directly and the snackbar
            // is skipped.
            if (!ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.Camera))
            {
                ActivityCompat.RequestPermissions(this, permissions, RC_HANDLE_CAMERA_PERM);
                return;
            }

            Snackbar.Make(mGraphicOverlay, Resource.String.permission_camera_rationale,
           Snackbar.LengthIndefinite)
           .SetAction(Resource.String.ok, delegate (View o) { ActivityCompat.RequestPermissions(this, permissions, RC_HANDLE_CAMERA_PERM); })
           .Show();
        }

        /// <summary>
        /// The single tracker that Create returns; its TrackingChanged event keeps IsFaceTracked
        /// current for the audio loop.
        /// </summary>
        GraphicFaceTracker FaceTracker = null;
        private bool IsFaceTracked;

        /// <summary>
        /// Builds a face detector limited to the most prominent face of at least 10 percent of the
        /// frame, feeds it through a MultiProcessor that gets trackers from this activity, then
        /// builds a 30 fps back-camera source and a tracker tied to the overlay.
        /// </summary>
        private void CreateCameraSource()
        {
            var context = Android.App.Application.Context;

            // A face detector is created to track faces.  An associated multi-processor instance
            // is set to receive the face detection results, track the faces, and maintain graphics for
            // each face on screen.  The factory is used by the multi-processor to create a separate
            // tracker instance for each face.
            FaceDetector detector = new FaceDetector.Builder(context)
            .SetClassificationType(ClassificationType.All)
            .SetProminentFaceOnly(true)
            .SetMinFaceSize(0.1f)
            .Build();

            // The builder gets this activity as its factory, so every detected face is handed to
            // the tracker returned by Create.
            detector.SetProcessor(
        new MultiProcessor.Builder(this)
                .Build());

            // A detector that is not yet operational is only logged; the camera source is still
            // built.
            if (!detector.IsOperational)
            {
                Log.Warn(TAG, "Face detector dependencies are not yet available.");
            }

            // The display height is passed as the requested preview width and the display width as
            // its height, the reverse of their order on the portrait screen.
            mCameraSource = new CameraSource.Builder(context, detector)
                    .SetRequestedPreviewSize(Resources.DisplayMetrics.HeightPixels, Resources.DisplayMetrics.WidthPixels)
                    .SetFacing(CameraFacing.Back)
                    .SetRequestedFps(30.0f)
                    .Build();

            // Tracking changes arrive through this event; IsFaceTracked is one of the conditions
            // the audio loop checks before it plays a sound.
            FaceTracker = new GraphicFaceTracker(mGraphicOverlay, mCameraSource);
            FaceTracker.TrackingChanged += delegate (object s, bool e)
            {
                IsFaceTracked = e;
            };
        }

        /// <summary>
        /// Checks Play services, showing an error dialog if they are unavailable but carrying on,
        /// then starts the camera preview if a source exists and always starts microphone capture
        /// and the spectrum loop.
        /// </summary>
        private void StartCameraSource()
        {
            //check that the device has play services available.
            int code = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(ApplicationContext);
            if (code != ConnectionResult.Success)
            {
                var dlg = GoogleApiAvailability.Instance.GetErrorDialog(this, code, RC_HANDLE_GMS);
                dlg.Show();
            }

            // If starting fails the source is released and set to null, so later calls skip the
            // preview.
            if (mCameraSource != null)
            {
                try
                {
                    mPreview.Start(mCameraSource, mGraphicOverlay);
                }
                catch (Exception e)
                {
                    Log.Error(TAG, "Unable to start camera source.", e);
                    mCameraSource.Release();
                    mCameraSource = null;
                }
            }

            // The recorder is made fresh here, then the loop starts reading from it.
            PrepareAudioFFT();
            StartAudioFFT();
        }

        private static Android.Media.AudioSource RECORDER_SOURCE = Android.Media.AudioSource.Mic;
        private static Android.Media.ChannelIn RECORDER_CHANNELS = Android.Media.ChannelIn.Mono;
        private static Android.Media.Encoding RECORDER_AUDIO_ENCODING = Android.Media.Encoding.Pcm16bit;
        /// <summary>
        /// Capture format: microphone, mono, 16-bit PCM at 8000 samples per second.
        /// </summary>
        private static int RECORDER_SAMPLERATE = 8000;

        /// <summary>
        /// Recorder read by StartAudioFFT; released in OnPause and replaced on the next start.
        /// </summary>
        private AudioRecord audioRecorder;
        int buffsamples;
        short[] data16bit;
        double[] sampleBuffer;

        /// <summary>
        /// For each of the 32 bars, the last spectrum index that belongs to it; spacing widens
        /// toward high indexes, ending at 255.
        /// </summary>
        int[] ThisSpectrumBarsMaxIndex;
        int PrevAudioLevel = 0;



        /// <summary>
        /// Creates the recorder and its buffers and lists the bar boundaries. A 640-byte buffer
        /// holds 320 16-bit samples, which is 40 ms of audio at 8000 Hz.
        /// </summary>
        private void PrepareAudioFFT()
        {
            // The block size is in bytes; halving it gives the sample count per read.
            int blockSize = 640;
            buffsamples = blockSize / 2;
            audioRecorder = new AudioRecord(RECORDER_SOURCE, RECORDER_SAMPLERATE, RECORDER_CHANNELS, RECORDER_AUDIO_ENCODING, blockSize);
            data16bit = new short[buffsamples];
            // The 320 samples of each read are copied into the start of this 512-element buffer,
            // which is then passed to FourierTransform.Spectrum.
            sampleBuffer = new double[512];

            // Bar k covers the spectrum indexes after the previous bar's boundary up to its own:
            // bar 0 is 0 to 3, bar 5 is 13 to 15, bar 6 is 16 to 18 and bar 7 is 19 to 21.
            ThisSpectrumBarsMaxIndex = new int[] {
                3,5,7,10,12,15,18,21,24,27,30,33,37,41,45,49,53,58,63,68,74,80,87,95,103,113,124,138,154,175,204,255
            };
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.RecordAudio) != Android.Content.PM.Permission.Granted)
            {
                RequestAudioPermission();
            }

        }

        private void RequestAudioPermission()
        {
            Log.Warn(TAG, "Audio permission is not granted. Requesting permission");

            var permissions = new string[] { Android.Manifest.Permission.RecordAudio };

            if (!ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.RecordAudio))
            {
                ActivityCompat.RequestPermissions(this, permissions, RC_HANDLE_AUDIO_PERM);
                return;
            }

            Snackbar.Make(mGraphicOverlay, Resource.String.permission_audio_rationale,
                Snackbar.LengthIndefinite)
           .SetAction(Resource.String.ok, delegate (View o) { ActivityCompat.RequestPermissions(this, permissions, RC_HANDLE_AUDIO_PERM); })
           .Show();
        }

        /// <summary>
        /// Runs while the recorder is recording: reads one block, computes its spectrum, reduces it
        /// to 32 bar levels, updates three progress bars, and, when allowed, starts or stops the
        /// animal sound and sets the face frame index. Each pass catches its own exceptions so one
        /// bad block does not end the loop.
        /// </summary>
        async void StartAudioFFT()
        {
            try
            {

                audioRecorder.StartRecording();

            }
            catch (Exception e)
            {
            }
            // The loop ends when recording stops, for example after the recorder is released in
            // OnPause.
            while (audioRecorder.RecordingState == RecordState.Recording)
            {
                try
                {
                    await audioRecorder.ReadAsync(data16bit, 0, buffsamples);
                    // Array copy widens the 16-bit samples to doubles in place at the start of
                    // sampleBuffer.
                    data16bit.CopyTo(sampleBuffer, 0);
                    double[] spectrum = FourierTransform.Spectrum(ref sampleBuffer, 1);

                    double[] SpectrumValue = new double[_NumOfBars];

                    double SpectrumVal = 0;
                    double PrevSpectrumBarMax = 0;
                    double SpectrumBarMax = 0;

                    double MinDB = -90;
                    double MaxDB = 90;
                    double VertMax = 155.953125;
                    int SpectrumBarInx = 0;
                    int _VerticalLengthMax = 160;

                    double[] FFTData = new double[_NumOfBars];

                    // Bars are built in one pass: each index's scaled level updates the running
                    // maximum, and at a bar's boundary index that maximum is capped, stored and
                    // reset for the next bar.
                    for (int i = 0; i < spectrum.Length; i++)
                    {
                        try
                        {
                            // Normalises by the 512-point length and the largest 16-bit sample
                            // value before taking decibels.
                            double fPower = spectrum[i] / 512 / 32767;

                            double SpectrumValDB = 20 * Math.Log10(fPower);

                            // Maps decibels onto the bar scale: -90 dB gives 0, -45 dB gives (45 /
                            // 90) * 155.953125 = 77.98, and 0 dB gives 155.95; values are later
                            // capped at 160.
                            SpectrumVal = ((SpectrumValDB - MinDB) / MaxDB) * VertMax;
                            if (SpectrumBarMax < SpectrumVal)
                                SpectrumBarMax = SpectrumVal;
                            // A zero spectrum value gives minus infinity decibels, which never
                            // beats the running maximum, so silent bars stay at 0 and negative
                            // values are never stored.
                            if (SpectrumBarMax < 0)
                                SpectrumBarMax = 0;

                            // A boundary index closes the current bar; the maximum so far becomes
                            // that bar's level.
                            if (i == ThisSpectrumBarsMaxIndex[SpectrumBarInx])
                            {

                                if (SpectrumBarMax > _VerticalLengthMax)
                                    SpectrumBarMax = _VerticalLengthMax;

                                SpectrumValue[SpectrumBarInx] = SpectrumBarMax;
                                PrevSpectrumBarMax = SpectrumBarMax;
                                SpectrumBarMax = 0;
                                SpectrumBarInx++;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    Equlizer5.Progress = (int)SpectrumValue[5];
                    Equlizer6.Progress = (int)SpectrumValue[6];
                    Equlizer7.Progress = (int)SpectrumValue[7];

                    // A sound starts only while a face is tracked, no sound is running, and the
                    // chosen bar's level exceeds the seek bar progress.
                    if (IsFaceTracked == true && swAnimalSound.IsRunning == false &&
                        SpectrumValue[ThresholdEqulizerBarInx] > barThreshold.Progress)
                    {
                        // The pitch is drawn evenly from the animal's range; for the cat, a random
                        // value of 0.5 gives 0.85 + 0.5 * 0.4 = 1.05.
                        float rate = (float)(SelectedAnimalSoundRateMin + rnd.NextDouble() * (SelectedAnimalSoundRateMax - SelectedAnimalSoundRateMin));
                        AnimalSoundStream = sp.Play(SelectedAnimalSound, 1, 1, 1, 0, rate);
                        swAnimalSound.Start();
                    }
                    // After tsAnimalSound the sound is stopped and the stopwatch cleared, so the
                    // next loud block can trigger again; the face returns to frame 0.
                    if (swAnimalSound.Elapsed > tsAnimalSound)
                    {
                        sp.Stop(AnimalSoundStream);
                        swAnimalSound.Reset();

                        CurrentFaceFrameIndex = 0;
                    }
                    // The frame index follows the elapsed share of the sound time; for the cat's
                    // 14 frames, 250 ms of 500 gives frame 7.
                    if (swAnimalSound.IsRunning == true)
                    {
                        double elapsedFraction = swAnimalSound.Elapsed.TotalMilliseconds / tsAnimalSound.TotalMilliseconds;
                        CurrentFaceFrameIndex = (int)(SelectedAnimalFramesCount * elapsedFraction);
                    }

                    FFTData = SpectrumValue;
                }
                catch(Exception e)
                {

                }
            }
        }

        /// <summary>
        /// Called by the MultiProcessor for each detected face; every call returns the same tracker
        /// made in CreateCameraSource, so all faces share it.
        /// </summary>
        public Tracker Create(Java.Lang.Object item)
        {
            return FaceTracker;
        }
    }
}
