/*
 * Keeps a list of graphics and the preview size under one lock and draws the graphics over the
 * camera preview. Add, Remove, Clear and SetCameraInfo change that state under the lock and then
 * ask for a redraw. Under the same lock, OnDraw turns the preview size into width and height scale
 * factors. The graphics read these factors through their scaling methods while drawing, and they
 * are drawn in the order they were added.
 */
using Android.Content;
using Android.Gms.Vision;
using Android.Graphics;
using Android.Util;
using Android.Views;
using System.Collections.Generic;

namespace LiveCam.Droid
{
    /// <summary>
    /// A view over the camera preview that draws its graphics, scaled from preview pixels to its own.
    /// </summary>
    public class GraphicOverlay : View
    {
        /// <summary>
        /// Guards mGraphics and the preview size, which are shared by the methods that change them
        /// and by OnDraw.
        /// </summary>
        private object mLock = new object();
        private List<Graphic> mGraphics = new List<Graphic>();
        private int mPreviewWidth;
        private int mPreviewHeight;

        public GraphicOverlay(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Set by OnDraw from the canvas and preview sizes, and 1 until a nonzero preview size is
        /// known.
        /// </summary>
        public float WidthScaleFactor { get; private set; } = 1;
        public float HeightScaleFactor { get; private set; } = 1;
        public CameraFacing CameraFacing { get; private set; } = CameraFacing.Back;

        public void Clear()
        {
            lock (mLock)
            {
                mGraphics.Clear();
            }
            PostInvalidate();
        }

        /// <summary>
        /// Adds a graphic once; adding it again leaves it as it is.
        /// </summary>
        public void Add(Graphic graphic)
        {
            lock (mLock)
            {
                if (!mGraphics.Contains(graphic))
                {
                    mGraphics.Add(graphic);
                }
            }
            PostInvalidate();
        }

        public void Remove(Graphic graphic)
        {
            lock (mLock)
            {
                mGraphics.Remove(graphic);
            }
            PostInvalidate();
        }

        public void SetCameraInfo(int previewWidth, int previewHeight, CameraFacing facing)
        {
            lock (mLock)
            {
                mPreviewWidth = previewWidth;
                mPreviewHeight = previewHeight;
                CameraFacing = facing;
            }
            PostInvalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            lock (mLock)
            {
                // Until SetCameraInfo gives a nonzero size, the factors keep their last value.
                // Example: a 1080-wide canvas over a 720-wide preview gives a factor of 1.5.
                if (mPreviewWidth != 0 && mPreviewHeight != 0)
                {
                    WidthScaleFactor = (float)canvas.Width / mPreviewWidth;
                    HeightScaleFactor = (float)canvas.Height / mPreviewHeight;
                }
                foreach (Graphic graphic in mGraphics)
                {
                    graphic.Draw(canvas);
                }
            }
        }
    }
}
