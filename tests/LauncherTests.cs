/*
 * Runs end-to-end scenarios through App, each one a semicolon script of launcher commands, and
 * checks the printed output: view dumps from the screen command, plus lines for permissions,
 * drawing, sounds, intents and the end of the process. Several tests run one App twice so that the
 * second start finds what the first stored in its data folder. The wait commands give the camera
 * and microphone threads time to deliver input before anything is checked.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // What the user does and sees, each run through stubs/Launcher on input made here.
    public class LauncherTests
    {
        [Fact]
        public void HelpPanelShowsOnTheFirstStartOnly()
        {
            var app = new App();
            string first = app.Run("screen;tap btnGotIt;screen");
            // (?s) lets .* cross lines, so the panel must be visible in the first dump and gone in
            // the one taken after the tap.
            Assert.Matches("(?s)frmHowToUse VISIBLE.*frmHowToUse GONE", first);
            // A second start on the same data folder must keep the panel hidden.
            Assert.Contains("frmHowToUse GONE", app.Run("screen"));
        }

        [Fact]
        public void AnimalChoiceIsKeptAcrossStarts()
        {
            var app = new App();
            string first = app.Run("tap imgAnimalDog;screen");
            Assert.Contains("id=imgAnimalDog VISIBLE image=DogAvatar alpha=1", first);
            // The animal that is not chosen shows its no-selection image, dimmed to alpha 0.7.
            Assert.Contains("id=imgAnimalCat VISIBLE image=CatAvatarNoSel alpha=0.7", first);
            Assert.Contains("id=imgAnimalDog VISIBLE image=DogAvatar alpha=1", app.Run("screen"));
        }

        [Fact]
        public void BackClosesTheApp()
        {
            string output = new App().Run("back;screen");
            Assert.EndsWith("killed\n", output);
            // No view tree is printed, so the screen command after back produced nothing.
            Assert.DoesNotContain("FrameLayout", output);
        }

        [Fact]
        public void StartAsksForTheCameraThenTheMicrophone()
        {
            string output = new App().Run("screen");
            // ^ anchors the match at the start of the output: both permission lines come first,
            // camera before microphone, and the screen dump follows.
            Assert.Matches("(?s)^permission android.permission.CAMERA granted\npermission android.permission.RECORD_AUDIO granted\n.*id=frmHowToUse", output);
        }

        [Fact]
        public void DeniedPermissionClosesTheApp()
        {
            var app = new App();
            app.Device["DEVICE_DENY"] = "android.permission.RECORD_AUDIO";
            // The whole output is compared, so after the denied microphone nothing else is
            // printed, not even the screen dump.
            Assert.Equal("permission android.permission.CAMERA granted\npermission android.permission.RECORD_AUDIO denied\nkilled\n", app.Run("screen"));
        }

        [Fact]
        public void FaceGetsTheChosenAnimalDrawnOverIt()
        {
            var app = new App();
            app.SeeFace(60);
            // The first wait lets faces arrive while the initial animal is shown; the last lets
            // frames arrive with the dog.
            string output = app.Run("wait 500;tap imgAnimalDog;wait 500");
            // For the same face, 400 600 200 200, the cat box reaches 90 px past it on every side
            // (400 - 90 = 310, 600 + 200 + 90 = 890), while the dog box is smaller.
            Assert.Contains("draw cat0 310,510,690,890", output);
            Assert.Contains("draw dog0 371,555,661,845", output);
            string resumed = app.Run("wait 300;pause;wait 200;resume;screen;wait 500");
            // The search starts at the screen dump taken after resume, so only drawing after the
            // resume counts.
            Assert.Contains("draw dog", resumed.Substring(resumed.IndexOf("id=frmHowToUse")));
        }

        [Fact]
        public void LoudBandWithAFacePlaysTheAnimalSound()
        {
            var app = new App();
            app.HearTone(265, 2, 10000);
            app.SeeFace(60);
            var sound = Regex.Match(app.Run("wait 1500"), "sound meow rate (.*)");
            Assert.True(sound.Success);
            // The sound line's rate must lie between 0.85 and 1.25 for this 265 Hz tone at
            // amplitude 10000.
            Assert.InRange(float.Parse(sound.Groups[1].Value, CultureInfo.InvariantCulture), 0.85f, 1.25f);
            string paused = app.Run("wait 300;pause;wait 200;screen;wait 1200");
            // Only output after the dump is searched, so a sound that started before the pause
            // does not fail the test.
            Assert.DoesNotContain("\nsound ", paused.Substring(paused.IndexOf("id=frmHowToUse")));
        }

        [Fact]
        public void ThresholdBandAndLevelAreKeptAndTheLevelStopsTheSound()
        {
            var app = new App();
            // This first run only changes and stores the band and the threshold; the second start
            // below must show them kept.
            app.Run("touch Equlizer 100;seek barThreshold 150");
            app.HearTone(265, 2, 10000);
            app.SeeFace(60);
            string output = app.Run("screen;wait 1500");
            Assert.Contains("id=barThreshold VISIBLE alpha=1 progress=150 translationY=96", output);
            // With the threshold raised to 150, the same tone and face that play a sound in the
            // previous test now play none.
            Assert.DoesNotContain("\nsound ", output);
        }

        [Fact]
        public void SpanishDeviceShowsSpanishTexts()
        {
            var app = new App();
            // LANG reaches the launcher's environment through App.Run.
            app.Device["LANG"] = "es_ES.UTF-8";
            string output = app.Run("screen");
            Assert.Contains("text=\"Elige un animal\"", output);
            Assert.Contains("id=btnGotIt VISIBLE text=\"Entendido\"", output);
            Assert.Contains("id=tvTry VISIBLE text=\"Prueba\"", output);
        }

        [Fact]
        public void TappingTheTryPictureOpensItsStorePage()
        {
            string output = new App().Run("screen;tap imgTry");
            string name = Regex.Match(output, "id=tvName VISIBLE text=\"(.*?)\"").Groups[1].Value;
            // An ad's name may differ from the shown text only in spaces, so both forms are
            // compared.
            var ad = Ads.Source.AdsTryApps.First(a => a.Name == name || a.Name.Replace(" ", "") == name.Replace(" ", ""));
            // The tap opens a Play Store VIEW intent with the ad's Url as the package id, and the
            // process is then killed.
            Assert.EndsWith("intent android.intent.action.VIEW https://play.google.com/store/apps/details?id=" + ad.Url + "\nkilled\n", output);
        }
    }
}
