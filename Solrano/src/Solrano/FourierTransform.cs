using System.Numerics;

namespace Solrano
{
    public static class FourierTransform
    {
        /// <summary>
        /// Applies the window to x in place (1: Hann) and returns the magnitudes |X[k]|, k &lt; N/2,
        /// of x's Fourier transform, unnormalised.
        /// </summary>
        public static double[] Spectrum(ref double[] x, int window)
        {
            if (window == 1)
                new FftSharp.Windows.Hanning().ApplyInPlace(x);
            Complex[] transform = FftSharp.FFT.Forward(x);
            double[] spectrum = new double[x.Length / 2];
            for (int k = 0; k < spectrum.Length; k++)
                spectrum[k] = transform[k].Magnitude;
            return spectrum;
        }
    }
}
