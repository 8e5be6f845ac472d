/*
 * Runs the built Launcher as a child process on a fake device described by environment variables,
 * feeds it a script of commands and returns everything it printed. Data is one temporary folder,
 * passed as DEVICE_DATA on every Run of the same App, so a later run sees what an earlier one left
 * there. SeeFace and HearTone write the camera and microphone input files into that folder and
 * record them in Device, so they must be called before the Run they should affect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests
{
    // Starts the app through stubs/Launcher, as a user would, and returns what it printed.
    public class App
    {
        public string Data { get; } = Directory.CreateTempSubdirectory("solrano-test").FullName;
        /// <summary>
        /// Settings of the fake device, copied into the child's environment on each Run; LANG
        /// starts as US English.
        /// </summary>
        public Dictionary<string, string> Device { get; } = new Dictionary<string, string> { ["LANG"] = "en_US.UTF-8" };

        public string Run(string input)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Launcher.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // A device entry that was never set is passed as an empty string; the camera stub then
            // starts no frame thread, so no face is ever seen.
            foreach (var name in new[] { "DEVICE_MIC", "DEVICE_CAMERA", "DEVICE_DENY" })
                start.Environment[name] = Device.GetValueOrDefault(name, "");
            start.Environment["DEVICE_DATA"] = Data;
            start.Environment["LANG"] = Device["LANG"];
            using var process = Process.Start(start);
            // Semicolons separate commands, so "tap btnGotIt;screen" becomes two input lines;
            // closing the input ends the launcher's read loop, which pauses and destroys the
            // activity and exits.
            process.StandardInput.Write(input.Replace(";", "\n"));
            process.StandardInput.Close();
            // Reading starts before the wait so the child can't stall on a full output pipe; after
            // 60 s it is killed and whatever was read is returned.
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(60000))
                process.Kill();
            return output.Result;
        }

        // The camera sees the face 400 600 200 200 in its first frames, then none.
        public void SeeFace(int frames)
        {
            Device["DEVICE_CAMERA"] = Path.Combine(Data, "camera.txt");
            // One line per frame; frames after the last line report no face, so no closing "-"
            // line is needed.
            File.WriteAllText(Device["DEVICE_CAMERA"], string.Concat(Enumerable.Repeat("400 600 200 200\n", frames)));
        }

        // The microphone hears a sine, as a mono 16-bit 8000 Hz WAV file.
        public void HearTone(double hz, double seconds, double amplitude)
        {
            // Sample count at 8000 samples a second, e.g. 2 s gives 16000 samples and 32000 data
            // bytes.
            int n = (int)(8000 * seconds);
            Device["DEVICE_MIC"] = Path.Combine(Data, "mic.wav");
            using var writer = new BinaryWriter(File.Create(Device["DEVICE_MIC"]));
            writer.Write("RIFF"u8);
            // The RIFF size counts the 36 header bytes after this field plus the data bytes: 36 +
            // 32000 for 2 s.
            writer.Write(36 + n * 2);
            writer.Write("WAVEfmt "u8);
            writer.Write(new byte[] { 16, 0, 0, 0, 1, 0, 1, 0 });
            writer.Write(8000);
            // Bytes per second: 8000 samples of 2 bytes each.
            writer.Write(16000);
            writer.Write(new byte[] { 2, 0, 16, 0 });
            writer.Write("data"u8);
            writer.Write(n * 2);
            for (int i = 0; i < n; i++)
                writer.Write((short)(amplitude * Math.Sin(2 * Math.PI * hz * i / 8000)));
        }
    }
}
