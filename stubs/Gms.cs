// Stand-in for Google Play Services Base and Vision (Android.Gms.Common, Android.Gms.Vision,
// Android.Gms.Vision.Faces), which no registry serves: the services are always available, and the
// camera reads its frames from the DEVICE_CAMERA file, one line a frame at the requested rate
// ("x y w h" one face in preview pixels, "-" none; after the last line, none), and hands each to
// its detector's multi-processor, which tracks the face. Not the library: only the members the app calls.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Android.Content;
using Android.Gms.Common.Images;
using Android.Gms.Vision.Faces;
using Android.Graphics;
using Android.Views;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always reports success, where the library checks the device's Play services.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public Android.App.Dialog GetErrorDialog(Android.App.Activity activity, int errorCode, int requestCode) => new Android.App.Dialog("Google Play services error " + errorCode);
    }
}

namespace Android.Gms.Common.Images
{
    public class Size
    {
        public Size(int width, int height) { Width = width; Height = height; }

        public int Width { get; }
        public int Height { get; }
    }
}

namespace Android.Gms.Vision
{
    public enum CameraFacing { Back = 0, Front = 1 }

    public class Detector : Java.Lang.Object
    {
        private MultiProcessor processor;

        /// <summary>
        /// Always true, where the library's detector reports false while its detection parts are
        /// not yet on the device.
        /// </summary>
        public bool IsOperational => true;

        public void SetProcessor(MultiProcessor processor) => this.processor = processor;

        internal void ReceiveFrame(Face face) => processor?.ReceiveDetections(new Detections(face));

        // The frame's detections: its face, or none.
        public class Detections
        {
            internal Detections(Face face) { Face = face; }

            internal Face Face { get; }
        }
    }

    public class Tracker : Java.Lang.Object
    {
        public virtual void OnNewItem(int id, Java.Lang.Object item) { }
        public virtual void OnUpdate(Detector.Detections detections, Java.Lang.Object item) { }
        public virtual void OnMissing(Detector.Detections detections) { }
        public virtual void OnDone() { }
    }

    // Follows the face from frame to frame with a tracker from the factory; a face missing from
    // 3 frames in a row is done, and the next one is new.
    public class MultiProcessor : Java.Lang.Object
    {
        private const int MaxGapFrames = 3;
        private readonly IFactory factory;
        private Tracker tracker;
        private int id, missing;

        private MultiProcessor(IFactory factory) { this.factory = factory; }

        public interface IFactory
        {
            Tracker Create(Java.Lang.Object item);
        }

        /// <summary>
        /// Feeds a single tracker, where the library's multi-processor keeps one tracker per face
        /// id in the detections.
        /// </summary>
        internal void ReceiveDetections(Detector.Detections detections)
        {
            var face = detections.Face;
            if (face != null)
            {
                if (tracker == null)
                {
                    tracker = factory.Create(face);
                    tracker.OnNewItem(++id, face);
                }
                missing = 0;
                tracker.OnUpdate(detections, face);
            }
            else if (tracker != null)
            {
                tracker.OnMissing(detections);
                if (++missing == MaxGapFrames)
                {
                    tracker.OnDone();
                    tracker = null;
                }
            }
        }

        public class Builder
        {
            private readonly IFactory factory;

            public Builder(IFactory factory) { this.factory = factory; }

            public MultiProcessor Build() => new MultiProcessor(factory);
        }
    }

    public class CameraSource : Java.Lang.Object
    {
        private readonly Detector detector;
        private readonly float fps;
        private CancellationTokenSource running;

        private CameraSource(Detector detector, Size previewSize, CameraFacing facing, float fps)
        {
            this.detector = detector;
            PreviewSize = previewSize;
            CameraFacing = facing;
            this.fps = fps;
        }

        /// <summary>
        /// The requested size as given, where the library reports the size the camera actually
        /// picked.
        /// </summary>
        public Size PreviewSize { get; }
        public CameraFacing CameraFacing { get; }

        /// <summary>
        /// Ignores the surface holder and shows no preview; without DEVICE_CAMERA, no frame ever
        /// arrives.
        /// </summary>
        public CameraSource Start(ISurfaceHolder surfaceHolder)
        {
            string path = Environment.GetEnvironmentVariable("DEVICE_CAMERA");
            if (!string.IsNullOrEmpty(path) && running == null)
            {
                var token = (running = new CancellationTokenSource()).Token;
                new Thread(() => Run(path, token)) { IsBackground = true }.Start();
            }
            return this;
        }

        public void Stop()
        {
            running?.Cancel();
            running = null;
        }

        /// <summary>
        /// Only stops, while the library's release also frees the camera and the detector.
        /// </summary>
        public void Release() => Stop();

        // Frame n comes n / fps seconds after the start.
        private void Run(string path, CancellationToken token)
        {
            using var lines = File.ReadLines(path).GetEnumerator();
            var clock = Stopwatch.StartNew();
            for (int n = 0; !token.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(Math.Max(0, n * 1000 / fps - clock.Elapsed.TotalMilliseconds))); n++)
            {
                var v = (lines.MoveNext() ? lines.Current : "-").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Func<int, float> f = i => float.Parse(v[i], CultureInfo.InvariantCulture);
                detector.ReceiveFrame(v.Length == 4 ? new Face(f(0), f(1), f(2), f(3)) : null);
            }
        }

        public class Builder
        {
            private readonly Detector detector;
            private Size previewSize;
            private CameraFacing facing;
            private float fps = 30;

            public Builder(Context context, Detector detector) { this.detector = detector; }

            public Builder SetRequestedPreviewSize(int width, int height) { previewSize = new Size(width, height); return this; }
            public Builder SetFacing(CameraFacing facing) { this.facing = facing; return this; }
            public Builder SetRequestedFps(float fps) { this.fps = fps; return this; }

            public CameraSource Build() => new CameraSource(detector, previewSize, facing, fps);
        }
    }
}

namespace Android.Gms.Vision.Faces
{
    public enum ClassificationType { None, All }

    public class Face : Java.Lang.Object
    {
        internal Face(float x, float y, float width, float height) { Position = new PointF(x, y); Width = width; Height = height; }

        public PointF Position { get; }
        public float Width { get; }
        public float Height { get; }
    }

    public class FaceDetector : Android.Gms.Vision.Detector
    {
        public class Builder
        {
            public Builder(Context context) { }

            /// <summary>
            /// These setters ignore their arguments, so classification, prominent-face-only and
            /// minimum face size have no effect, unlike the library's builder.
            /// </summary>
            public Builder SetClassificationType(ClassificationType type) => this;
            public Builder SetProminentFaceOnly(bool prominentFaceOnly) => this;
            public Builder SetMinFaceSize(float proportionalMinFaceSize) => this;

            public FaceDetector Build() => new FaceDetector();
        }
    }
}
