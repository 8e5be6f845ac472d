using Android.Gms.Vision.Faces;
using Android.Graphics;
using System;
using Xamarin.Forms;

namespace LiveCam.Droid
{
    public class FaceGraphic : Graphic
    {
        /// <summary>
        /// Draw reads the face that UpdateFace writes, and volatile lets it see the latest write.
        /// </summary>
        private volatile Face mFace;
        private int mFaceId;
        private Paint FacePaint = new Paint();
        private object locker = new object();

        public FaceGraphic(GraphicOverlay overlay) : base(overlay)
        {
        }

        /// <summary>
        /// Updates the face instance from the detection of the most recent frame.
        /// </summary>
        public void UpdateFace(Face face)
        {
            mFace = face;
            PostInvalidate();
        }

        /// <summary>
        /// Draws the face annotations for position on the supplied canvas.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            // mFace is null until the first UpdateFace, and any exception here skips drawing for
            // this frame.
            try
            {
                // One read of mFace, so that position and size come from the same face.
                Face face = mFace;
                // Offsets are fractions of the face size on the overlay, added after translation.
                // With a face 200 overlay pixels wide and an offset of 0.1, the centre moves by 20.
                float cx = TranslateX(face.Position.X + face.Width / 2) + ScaleX(face.Width) * Solrano.MainActivity.SelectedAnimalFaceOffsetX;
                float cy = TranslateY(face.Position.Y + face.Height / 2) + ScaleY(face.Height) * Solrano.MainActivity.SelectedAnimalFaceOffsetY;
                // Half-extents times the scale, so the picture covers the face box times the scale
                // and is centred on (cx, cy).
                float sx = ScaleX(face.Width / 2) * Solrano.MainActivity.SelectedAnimalFaceScale;
                float sy = ScaleY(face.Height / 2) * Solrano.MainActivity.SelectedAnimalFaceScale;
                float l = cx - sx;
                float t = cy - sy;
                float r = cx + sx;
                float b = cy + sy;
                RectF rect = new RectF(l, t, r, b);

                canvas.DrawBitmap(Solrano.MainActivity.SelectedAnimalFaceBitmaps[Solrano.MainActivity.CurrentFaceFrameIndex], Solrano.MainActivity.rectSelectedAnimalFaceSrc, rect, FacePaint);
            }
            catch (Exception ex)
            {

            }
        }
    }
}
