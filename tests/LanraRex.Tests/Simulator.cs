/*
 * Test helper: runs stubs/device_simulator.py on a pseudo-terminal in its own folder for one test
 * and reads back the settings, event log and flash image it keeps in its files.
 */
using System;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace LanraRex.Tests
{
    public sealed class Simulator : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "lanrarex-" + Guid.NewGuid().ToString("N"));
        public string Port { get { return Path.Combine(Folder, "ttyS_COM5"); } }
        public string StateFile { get { return Path.Combine(Folder, "state.json"); } }
        public string FlashFile { get { return Path.Combine(Folder, "flash.json"); } }
        readonly Process process;

        public Simulator(string role, string initialState = null)
        {
            Directory.CreateDirectory(Folder);
            if (initialState != null) File.WriteAllText(StateFile, initialState);
            string root = TestContext.CurrentContext.TestDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "device_simulator.py"))) root = Path.GetDirectoryName(root);
            var start = new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "device_simulator.py") + "\" --role " + role
                + " --port \"" + Port + "\" --state \"" + StateFile + "\" --flash \"" + FlashFile + "\" --boot-timeout 3")
            { UseShellExecute = false, RedirectStandardOutput = true };
            process = Process.Start(start);
            process.StandardOutput.ReadLine();
        }

        public string State { get { return File.ReadAllText(StateFile); } }

        /// <summary>Ends the simulator as if the device were unplugged; its files stay.</summary>
        public void Unplug()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }

        public void Dispose()
        {
            Unplug();
            Directory.Delete(Folder, true);
        }
    }
}
