/*
 * Calls app code directly inside the test process: the Fourier spectrum, the translation lookup
 * and the random ad picker, each with inputs whose right answer follows from simple arithmetic.
 */
using System;
using System.Globalization;
using System.Linq;
using Multilingual;
using Solrano;
using Xunit;

namespace Tests
{
    // The code that the screens rest on, called as the app calls it.
    public class UnitTests
    {
        [Fact]
        public void SpectrumPeaksAtTheSinesBinAndIsZeroInSilence()
        {
            // 512 samples holding exactly 17 sine periods put the energy into bin 17; a 512-point
            // input gives 256 bins.
            double[] x = Enumerable.Range(0, 512).Select(i => 10000 * Math.Sin(2 * Math.PI * 17 * i / 512)).ToArray();
            double[] spectrum = FourierTransform.Spectrum(ref x, 1);
            Assert.Equal(256, spectrum.Length);
            Assert.Equal(17, Array.IndexOf(spectrum, spectrum.Max()));
            // x goes in by ref; its first element, sin(0) = 0 before the call, must still be 0 to
            // six places afterwards.
            Assert.Equal(0, x[0], 6);
            double[] silence = new double[512];
            // All-zero input must give exactly zero in every bin.
            Assert.All(FourierTransform.Spectrum(ref silence, 1), m => Assert.Equal(0, m));
        }

        [Fact]
        public void TranslationFollowsTheDeviceLanguageElseTheCultureAndKeepsUnknownTexts()
        {
            // The second argument is the device language and wins over the culture; with it empty,
            // the culture decides, and a text with no entry comes back unchanged.
            TranslateExtension.SetCultureInfoFromOnCreate(new CultureInfo("en-US"), "es");
            Assert.Equal("Entendido", "Got it".GetTranslation());
            Assert.Equal("Mag33", "Mag33".GetTranslation());
            TranslateExtension.SetCultureInfoFromOnCreate(new CultureInfo("es-ES"), "");
            Assert.Equal("Entendido", "Got it".GetTranslation());
            TranslateExtension.SetCultureInfoFromOnCreate(new CultureInfo("en-US"), "");
            Assert.Equal("Got it", "Got it".GetTranslation());
        }

        [Fact]
        public void RandomAdIsNeverThisApp()
        {
            Assert.Equal("com.g.Sylalio", Android.App.Application.Context.PackageName);
            // 200 draws would make a hit very likely if the picker could return this app's own
            // package.
            for (int i = 0; i < 200; i++)
                Assert.NotEqual("com.g.Sylalio", Ads.Source.GetRndAd().Url);
        }
    }
}
