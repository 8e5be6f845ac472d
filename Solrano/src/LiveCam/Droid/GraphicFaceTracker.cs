/*
 * Turns the face detector's tracking callbacks into adding, updating and removing a single shared
 * FaceGraphic on the overlay. A new or updated face adds the graphic, which Add ignores when it is
 * already there, passes it the face and raises TrackingChanged with true. A missing or finished
 * face removes the graphic and raises false. The true event fires on every update, not only when
 * tracking starts.
 */
using Android.Gms.Vision;
using Android.Gms.Vision.Faces;
using System;

namespace LiveCam.Droid
{
    /// <summary>
    /// Keeps the face's graphic on the overlay while the face is seen, and tells when that changes.
    /// </summary>
    public class GraphicFaceTracker : Tracker
    {
        private GraphicOverlay mOverlay;
        private FaceGraphic mFaceGraphic;

        public event EventHandler<bool> TrackingChanged;

        public GraphicFaceTracker(GraphicOverlay overlay, CameraSource cameraSource)
        {
            mOverlay = overlay;
            mFaceGraphic = new FaceGraphic(overlay);
        }

        public override void OnNewItem(int id, Java.Lang.Object item)
        {
            Show((Face)item);
        }

        public override void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
        {
            Show((Face)item);
        }

        public override void OnMissing(Detector.Detections detections)
        {
            Hide();
        }

        public override void OnDone()
        {
            Hide();
        }

        private void Show(Face face)
        {
            mOverlay.Add(mFaceGraphic);
            mFaceGraphic.UpdateFace(face);
            TrackingChanged?.Invoke(this, true);
        }

        private void Hide()
        {
            mOverlay.Remove(mFaceGraphic);
            TrackingChanged?.Invoke(this, false);
        }
    }
}
