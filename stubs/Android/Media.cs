// Stand-in for Mono.Android's microphone and sound player (Android.Media): the microphone hears the
// WAV file that DEVICE_MIC names (16-bit PCM, mono) in real time, and silence after its end or
// without it; a played sound prints `sound NAME rate R`. Not the Android platform.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;

namespace Android.Media
{
    public enum AudioSource { Mic = 1 }

    public enum ChannelIn { Mono = 16 }

    public enum Encoding { Pcm16bit = 2 }

    public enum RecordState { Stopped = 1, Recording = 3 }

    public enum Stream { NotificationDefault = -1 }

    public class AudioRecord
    {
        private readonly int sampleRate;
        private readonly short[] samples = new short[0];
        private Stopwatch clock;
        private long position;

        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            sampleRate = sampleRateInHz;
            string path = Environment.GetEnvironmentVariable("DEVICE_MIC");
            if (!string.IsNullOrEmpty(path))
            {
                var wav = File.ReadAllBytes(path);
                int chunk = 12;
                while (System.Text.Encoding.ASCII.GetString(wav, chunk, 4) != "data")
                    chunk += 8 + BitConverter.ToInt32(wav, chunk + 4);
                samples = new short[Math.Min(BitConverter.ToInt32(wav, chunk + 4), wav.Length - chunk - 8) / 2];
                Buffer.BlockCopy(wav, chunk + 8, samples, 0, samples.Length * 2);
            }
        }

        public RecordState RecordingState { get; private set; } = RecordState.Stopped;

        public void StartRecording()
        {
            clock = Stopwatch.StartNew();
            RecordingState = RecordState.Recording;
        }

        public void Release() => RecordingState = RecordState.Stopped;

        // Completes once the microphone has heard the samples asked for.
        public async Task<int> ReadAsync(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            long due = (position + sizeInShorts) * 1000 / sampleRate - clock.ElapsedMilliseconds;
            if (due > 0)
                await Task.Delay((int)due).ConfigureAwait(false);
            for (int i = 0; i < sizeInShorts; i++, position++)
                audioData[offsetInShorts + i] = position < samples.Length ? samples[position] : (short)0;
            return sizeInShorts;
        }
    }

    public class SoundPool
    {
        private readonly List<int> sounds = new List<int>();
        private int streams;

        public SoundPool(int maxStreams, Stream streamType, int srcQuality) { }

        public int Load(Context context, int resId, int priority)
        {
            // Android decodes the sound in the background and reports it through a load-complete
            // listener; this stub only records the id and returns its 1-based place.
            sounds.Add(resId);
            return sounds.Count;
        }

        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            if (soundID < 1 || soundID > sounds.Count) return 0;
            Console.WriteLine("sound " + Resources.NameOf(sounds[soundID - 1]) + " rate " + rate.ToString(CultureInfo.InvariantCulture));
            return ++streams;
        }

        /// <summary>
        /// Does nothing here; Android stops the given stream.
        /// </summary>
        public void Stop(int streamID) { }
    }
}
