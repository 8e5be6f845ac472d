using Android.Gms.Vision;
using Android.Graphics;

namespace LiveCam.Droid
{
    /// <summary>
    /// A picture on a GraphicOverlay, placed in preview pixels that it maps to the overlay's pixels.
    /// </summary>
    public abstract class Graphic
    {
        private GraphicOverlay mOverlay;

        public Graphic(GraphicOverlay overlay)
        {
            mOverlay = overlay;
        }

        public abstract void Draw(Canvas canvas);

        public float ScaleX(float horizontal)
        {
            return horizontal * mOverlay.WidthScaleFactor;
        }

        public float ScaleY(float vertical)
        {
            return vertical * mOverlay.HeightScaleFactor;
        }

        /// <summary>
        /// The front camera's picture is mirrored.
        /// </summary>
        public float TranslateX(float x)
        {
            return mOverlay.CameraFacing == CameraFacing.Front ? mOverlay.Width - ScaleX(x) : ScaleX(x);
        }

        public float TranslateY(float y)
        {
            return ScaleY(y);
        }

        public void PostInvalidate()
        {
            mOverlay.PostInvalidate();
        }
    }
}
