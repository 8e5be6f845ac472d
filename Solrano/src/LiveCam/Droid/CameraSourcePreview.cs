/*
 * Hosts one SurfaceView for the camera preview and starts the camera source only once two things
 * have both happened, in either order: Start has been called and the surface has been created.
 * Each of these sets its own flag and then calls StartIfReady. StartIfReady starts the source on
 * the surface, gives the overlay the preview size turned to match the screen's orientation along
 * with the camera facing, and clears the overlay.
 */
using Android.Content;
using Android.Gms.Vision;
using Android.Util;
using Android.Views;

namespace LiveCam.Droid
{
    /// <summary>
    /// Shows the camera preview on a surface; the camera source starts once the surface exists.
    /// </summary>
    public class CameraSourcePreview : ViewGroup, ISurfaceHolderCallback
    {
        private SurfaceView mSurfaceView;
        private bool mStartRequested;
        private bool mSurfaceAvailable;
        private CameraSource mCameraSource;
        private GraphicOverlay mOverlay;

        public CameraSourcePreview(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            mSurfaceView = new SurfaceView(context);
            mSurfaceView.Holder.AddCallback(this);
            AddView(mSurfaceView);
        }

        public void Start(CameraSource cameraSource, GraphicOverlay overlay)
        {
            mCameraSource = cameraSource;
            mOverlay = overlay;
            mStartRequested = true;
            StartIfReady();
        }

        public void Stop()
        {
            mCameraSource?.Stop();
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            mSurfaceAvailable = true;
            StartIfReady();
        }

        private void StartIfReady()
        {
            if (mStartRequested && mSurfaceAvailable)
            {
                mCameraSource.Start(mSurfaceView.Holder);
                var size = mCameraSource.PreviewSize;
                DisplayMetrics metrics = Context.Resources.DisplayMetrics;
                // In portrait the camera's landscape picture stands on its side.
                if (metrics.WidthPixels < metrics.HeightPixels)
                {
                    // Example: a 1280×720 preview on a 1080×1920 portrait screen is passed as 720
                    // wide by 1280 high.
                    mOverlay.SetCameraInfo(size.Height, size.Width, mCameraSource.CameraFacing);
                }
                else
                {
                    mOverlay.SetCameraInfo(size.Width, size.Height, mCameraSource.CameraFacing);
                }
                mOverlay.Clear();
                // Clearing the request means a later surface callback will not start the source a
                // second time unless Start is called again.
                mStartRequested = false;
            }
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                // Each child, here only the surface view, fills this group; right − left and
                // bottom − top turn the parent's coordinates into this view's size.
                GetChildAt(i).Layout(0, 0, right - left, bottom - top);
            }
        }
    }
}
