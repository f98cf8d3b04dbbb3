/*
 * One test per job, each through the program's own presenter and the classes below it, talking
 * to the device simulator over a pseudo-terminal.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using LanraRex.BootLoader;
using LanraRex.LogDownloader;
using LanraRex.ReceiverSettings;
using LanraRex.SettingScreen;
using NUnit.Framework;

namespace LanraRex.Tests
{
    /// <summary>
    /// Each test runs one job end to end. A fake view stands in for the screen, the real presenter
    /// drives it, and a Simulator process plays the device on its own pseudo-terminal. Results are
    /// checked in the calls the view records and in the files the simulator keeps.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// WinForms windows need a single-threaded apartment, so this test runs on an STA thread.
        /// </summary>
        [Test, Apartment(ApartmentState.STA)]
        public void MainWindowOpensEveryScreen()
        {
            using (var main = new MainWindow())
            {
                main.Show();
                // Every button on the main window is clicked once, and each click must open one
                // owned screen. DoEvents runs the pending window messages before the next click.
                foreach (Button button in main.Controls.OfType<Button>())
                {
                    button.PerformClick();
                    Application.DoEvents();
                }
                // The owned screens must have exactly these five titles, in any order; a missing
                // or doubled screen fails the check.
                Assert.That(main.OwnedForms.Select(f => f.Text), Is.EquivalentTo(new[] {
                    "BootloaderView", "Receiver", "Log Download", "Receiver Settings", "Transmitter Settings" }));
                Assert.That(main.OwnedForms.All(f => f.Visible && f.Controls.Count > 0));
                // The owned screens are closed before the main window is disposed at the end of
                // the using block.
                foreach (Form screen in main.OwnedForms) screen.Close();
            }
        }

        [Test]
        public void ReceiverSettingsAreReadEditedWrittenAndVerified()
        {
            using (var sim = new Simulator("receiver"))
            {
                var view = new FakeReceiverSettingsView { Port = sim.Port };
                // The presenter is not kept in a variable. It works only through the view it is
                // handed, and the test drives it by calling methods on that view.
                new ReceiverSettingsPresenter(view);
                view.Connect();
                // The fake view records each call as a "name:values" string with the values joined
                // by commas, so assertions compare plain text.
                Assert.That(view.Calls, Does.Contain("meta:RX1001,2026-01-15,1.4.2,factory"));
                Assert.That(view.Calls, Does.Contain("modbus:1,5,True"));

                view.SerialNumber = "RX 2002";
                view.ProgrammedBy = "bench";
                view.Modbus = "7";
                view.TxID = "12";
                view.Discriminator = false;
                view.Upload();
                // A successful upload must end with this message as the very last call. The
                // simulator's state file then holds the new values in its JSON.
                Assert.That(view.Calls.Last(), Is.EqualTo("message:Upload Complete!"));
                StringAssert.Contains("\"modbusaddress\": 7,", sim.State);
                StringAssert.Contains("\"serialnumber\": \"RX 2002\"", sim.State);

                view.Connect();
                // The serial number was written as "RX 2002" but reads back as "RX2002"; the
                // read-back comparison tolerates this.
                Assert.That(view.Calls.Last(c => c.StartsWith("meta:")), Is.EqualTo("meta:RX2002,2026-01-15,1.4.2,bench"));
                Assert.That(view.Calls.Last(c => c.StartsWith("modbus:")), Is.EqualTo("modbus:7,12,False"));

                // A port with no device behind it: the connect fails and nothing may be uploaded there.
                view.Port = sim.Port + "9";
                view.Connect();
                // Last with a prefix finds the latest upload-state call, so any earlier
                // upload:True from the good port does not hide a missing disable.
                Assert.That(view.Calls.Last(c => c.StartsWith("upload:")), Is.EqualTo("upload:False"));
            }
        }

        [Test]
        public void TransmitterSettingsAreReadEditedWrittenAndVerified()
        {
            using (var sim = new Simulator("transmitter"))
            {
                var view = new FakeTransmitterSettingsView { Port = sim.Port };
                new TransmitterSettingPresenter(view);
                view.Connect();
                Assert.That(view.Calls, Does.Contain("meta:TX2001,1.4.2,factory"));
                Assert.That(view.Calls, Does.Contain("transmission:5,True,100,07.966,166"));
                Assert.That(view.Calls, Does.Contain("schedule:every 10 Minutes,24,every 1 Hours"));
                // DeltaRate is read from the view's property rather than from a recorded call.
                Assert.That(view.DeltaRate, Is.EqualTo("every 5 Minutes"));

                view.SerialNumber = "TX2002";
                view.ProgrammedBy = "bench";
                view.TxID = "9";
                view.MinimumPressureEnabled = true;
                view.MinimumPressure = 50;
                // A duration that is no number fails the upload, which may then be tried again.
                view.Schedule = new TransmissionScheduleGUIData { rate1 = "every 5 Minutes", rate1DurationHours = "x", rate2 = "every 4 Hours", rate2Enabled = true };
                view.Upload();
                // After the failed upload, the last call must re-enable the upload control.
                Assert.That(view.Calls.Last(), Is.EqualTo("upload:True"));
                view.Schedule.rate1DurationHours = "12";
                view.Upload();
                // The write runs in the background, so the test waits for the first message
                // starting with "message:Configuration" before checking its exact text.
                Assert.That(view.WaitFor("message:Configuration", 60));
                Assert.That(view.Calls, Does.Contain("message:Configuration Write Sucessful"));
                StringAssert.Contains("\"txid\": 9,", sim.State);
                // The value 24576 fits MinimumPressure 50 under the scale 50 × 16384 / 100 + 16384
                // = 8192 + 16384.
                StringAssert.Contains("\"minturnonpressure\": 24576,", sim.State);
                // Whitespace is stripped so the JSON layout does not matter. The first stage runs
                // every 5 minutes for 12 hours and gives [150,144]: 150 is 300 seconds in 2-second
                // units, and 144 = 12 × 60 / 5 wake-ups. The second stage runs every 4 hours and
                // gives 7200 = 14400 / 2, with 65535 as its count. The unused third stage stays
                // [0,0].
                Assert.That(Regex.Replace(sim.State, @"\s", ""), Does.Contain("\"schedule\":[[150,144],[7200,65535],[0,0]"));

                view.Convert();
                Assert.That(view.WaitFor("reading:"));
                // Substring(8) drops "reading:", and the two comma-separated numbers are parsed
                // with the current culture.
                double[] reading = view.Calls.Last(c => c.StartsWith("reading:")).Substring(8).Split(',').Select(double.Parse).ToArray();
                Assert.That(reading[0], Is.InRange(40, 60));
                Assert.That(reading[1], Is.InRange(20, 30));
            }
        }

        [Test]
        public void TransmitterLogIsDownloadedToCsvAndReset()
        {
            // Each payload holds one 16-bit field in the upper half and one in the lower. The pair
            // 32768 and 1024 is later expected as 100 Bar and 0 Celcius, and 16384 and 2024 as 0
            // Bar and 50 Celcius.
            string seeded = "{\"logs\": [[4, \"2026-12-01T10:00:00\", " + ((32768u << 16) | 1024) + "], [3, \"2026-12-01T10:00:01\", 0], [9, \"2026-12-01T10:05:00\", "
                + ((16384u << 16) | 2024) + "]]}";
            using (var sim = new Simulator("transmitter", seeded))
            {
                var view = new FakeDownloadLogView { Port = sim.Port, ClearLogs = true };
                new DownloadLogPresenter(view);
                view.Connect();
                Assert.That(view.WaitFor("download:True"));
                Assert.That(view.Calls, Does.Contain("tool:EMGTx,TX2001,1.4.2"));
                Assert.That(view.Calls, Does.Contain("logs:4,4092"));

                view.Download();
                // If the wait fails, the message lists every recorded call.
                Assert.That(view.WaitFor("folder:", 30), string.Join("\n", view.Calls));
                // The rows must come back in exactly this order, including two Sleep Command
                // Events, which the CSV check below counts again.
                Assert.That(view.Rows.Select(r => r[1]), Is.EqualTo(new[] { "AquisitionEvent", "TransmissionEvent", "Delta Pressure Positive Event", "PowerUp", "Sleep Command Event", "Sleep Command Event" }));
                Assert.That(view.Rows[0], Has.Member("Pressure: 100 Bar").And.Member("Temperature: 0 Celcius"));
                Assert.That(view.Rows[2], Has.Member("Pressure: 0 Bar").And.Member("Temperature: 50 Celcius"));
                string folder = view.Calls.Last(c => c.StartsWith("folder:")).Substring(7);
                // Several files may share this prefix, so the one written last is chosen.
                string csv = new DirectoryInfo(folder).GetFiles("EMGTx SN_TX2001*.csv").OrderBy(f => f.LastWriteTime).Last().FullName;
                StringAssert.Contains("SerialNumber: TX2001", File.ReadAllText(csv));
                Assert.That(File.ReadAllLines(csv).Count(l => l.Contains(",Sleep Command Event,")), Is.EqualTo(2));
                // With ClearLogs set, a connect:True call must follow the download, and the state
                // file must no longer hold any seeded timestamp.
                Assert.That(view.WaitFor("connect:True", 30));
                Assert.That(sim.State, Does.Not.Contain("2026-12-01"));

                view.Connect();
                // A second Connect must produce a second tool: call. The lambda counts those calls
                // rather than looking only at the last one.
                Assert.That(RecordingView.WaitUntil(() => view.Calls.Count(c => c.StartsWith("tool:")) == 2, 20), string.Join("\n", view.Calls));
            }
        }

        [Test]
        public void ReceiverIsWatchedLive()
        {
            using (var sim = new Simulator("receiver"))
            {
                var view = new FakeReceiverScreenView { Port = sim.Port };
                new ReceiverScreenPresenter(view);
                view.Start();
                try
                {
                    Assert.That(view.WaitFor("grid:FRAME_LOCKED"));
                    Assert.That(view.WaitFor("pressure:"));
                    // The eye, constellation and both chart calls must each carry exactly these
                    // values.
                    Assert.That(view.Calls, Has.Some.StartsWith("packet:").And.Some.EqualTo("eye:120").And.Some.EqualTo("constellation:1")
                        .And.Some.EqualTo("chart1:60").And.Some.EqualTo("chart2:60"));
                    string pressure = view.Calls.First(c => c.StartsWith("pressure:"));
                    // Substring(9) drops "pressure:". The first value must lie between 40 and 60,
                    // the same range the transmitter reading test accepts.
                    Assert.That(double.Parse(pressure.Substring(9).Split(',')[0]), Is.InRange(40, 60));

                    view.IncreaseGain();
                    // The gain appears in the grid row whose description is " Gain", with a
                    // leading space, and the match is exact.
                    Assert.That(RecordingView.WaitUntil(() => view.Grid.Any(v => v.description == " Gain" && v.value == 8), 10));
                    view.ToggleShortInput();
                    Assert.That(view.WaitFor("grid:SEARCHING"));
                    Assert.That(view.Calls, Has.Some.Match("^frame:.* SEARCHING$"));

                    // Stop and start again at once: packets must keep coming through one reader.
                    view.Start();
                    // The second Start must leave exactly one working reader. The next toggle
                    // undoes the short input, and at least three more pressure readings must then
                    // arrive.
                    view.Start();
                    view.ToggleShortInput();
                    // The count is taken before the wait, so only readings after the restart are
                    // counted.
                    int packetCount = view.Calls.Count(c => c.StartsWith("pressure:"));
                    Assert.That(RecordingView.WaitUntil(() => view.Calls.Count(c => c.StartsWith("pressure:")) >= packetCount + 3, 20));

                    // Unplugged: the reader must end rather than spin on reads that fail at once.
                    sim.Unplug();
                    // One second lets the reader see the lost port. After that, the whole process
                    // may use less than one second of CPU over two seconds, which a thread
                    // retrying failed reads in a tight loop would exceed.
                    Thread.Sleep(1000);
                    TimeSpan cpu = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
                    Thread.Sleep(2000);
                    Assert.That(System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime - cpu, Is.LessThan(TimeSpan.FromSeconds(1)));
                }
                finally
                {
                    // The reader is a foreground thread, so it must be stopped even after a failure.
                    view.Close();
                }
                Thread.Sleep(3000);
                // GenerateDirectory gives the folder where the receiver screen's CSV files are
                // expected. The newest WirelessPackets file must hold more lines than its first.
                string folder = new LogFileWriter().GenerateDirectory();
                FileInfo packets = new DirectoryInfo(folder).GetFiles("WirelessPackets_*.csv").OrderBy(f => f.LastWriteTime).Last();
                Assert.That(File.ReadAllLines(packets.FullName).Length, Is.GreaterThan(1));
                Assert.That(new DirectoryInfo(folder).GetFiles("ReceiverOperatingParameters_*.csv"), Is.Not.Empty);
            }
        }

        [Test]
        public void FirmwareIsFlashedThroughTheBootloader()
        {
            using (var sim = new Simulator("receiver"))
            {
                // 16 words at device address 0, 80 words from 0x1800 and one lone word at 0x2000.
                string hex = HexFile.Record(0, 0x0000, 16) + HexFile.Record(0x1000, 0x3000, 80) + HexFile.Record(0x2000, 0x4000, 1) + ":00000001FF\n";
                // The hex file sits in the simulator's folder, so Dispose deletes it with the
                // rest.
                var view = new FakeBootloaderView { Port = sim.Port, HexFile = Path.Combine(sim.Folder, "firmware.hex") };
                File.WriteAllText(view.HexFile, hex);
                new BootloaderPresenter(view);
                // SelectHexFile parses the file; it has to run before Start, which flashes what
                // was parsed.
                view.SelectHexFile();
                view.Start();
                Assert.That(view.WaitFor("status:Firmware bootloading complete", 90), string.Join("\n", view.Calls));
                string flash = File.ReadAllText(sim.FlashFile);
                // The expected words come from the program's own parser, so this checks the
                // transfer rather than the parsing. Each word must appear as "address": "data"
                // with six and eight hex digits.
                foreach (PIC_FlashMemory word in new Intel32HexParcer().ParseRawHexFile(hex))
                {
                    StringAssert.Contains("\"" + word.address.ToString("X6") + "\": \"" + word.data.ToString("X8") + "\"", flash);
                }
                // The total is 16 + 80 + 1 = 97, one colon per stored word, so the flash image
                // holds these words and no others.
                Assert.That(Regex.Matches(flash, ":").Count, Is.EqualTo(97));

                // One word past the device's program space, which the device refuses to write.
                File.WriteAllText(view.HexFile, HexFile.Record(0, 0x9000, 1) + ":00000001FF\n");
                // Byte address 0x9000 becomes word address 0x4800.
                view.SelectHexFile();
                view.Start();
                // The status text joins the fixed prefix and the device's reason with no space
                // between them, and it must match exactly.
                Assert.That(view.WaitFor("status:Bootloader error. Please retry.Write Program Failed", 90), string.Join("\n", view.Calls));
                // Only the first run's completion message may exist, so the refused write must not
                // also report success.
                Assert.That(view.Calls.Count(c => c.StartsWith("status:Firmware bootloading complete")), Is.EqualTo(1));
            }
        }
    }

    /// <summary>
    /// Builds Intel HEX text for the firmware test. It writes only type-0 data records with a
    /// 16-bit address field and no extended-address record, so byteAddress + count × 4 must stay at
    /// or below 0x10000.
    /// </summary>
    static class HexFile
    {
        /// <summary>Data records of 4 words each for count words from the byte address; word n holds 0x00AB0000 + seed + n.</summary>
        public static string Record(int seed, int byteAddress, int count)
        {
            var text = new StringBuilder();
            for (int n = 0; n < count; n += 4)
            {
                // The record header holds the byte count (16 for four words, fewer for the tail),
                // the address high and low bytes, and type 0. For example, Record(0x2000, 0x4000,
                // 1) gives count 4 and address bytes 0x40, 0x00.
                var bytes = new System.Collections.Generic.List<byte> { (byte)(Math.Min(4, count - n) * 4), (byte)((byteAddress + n * 4) >> 8), (byte)(byteAddress + n * 4), 0 };
                // BitConverter writes each word in machine byte order, least significant byte
                // first on little-endian machines. That matches the parser, which reads 01 02 03
                // 04 as 0x04030201.
                for (int w = n; w < Math.Min(n + 4, count); w++) bytes.AddRange(BitConverter.GetBytes(0x00AB0000 + seed + w));
                // The checksum is the two's complement of the byte sum, so all bytes of a record
                // add up to zero modulo 256; the byte cast keeps only the low eight bits.
                bytes.Add((byte)(-bytes.Sum(b => b)));
                text.Append(":" + string.Concat(bytes.Select(b => b.ToString("X2"))) + "\n");
            }
            return text.ToString();
        }
    }
}
