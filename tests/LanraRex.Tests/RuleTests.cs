/*
 * The rules the jobs rest on: dump and packet parsing, log decoding and scaling, schedule building
 * and the battery estimate, read-back verification, hex parsing and bootloader framing.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using LanraRex.BootLoader;
using LanraRex.LogDownloader;
using LanraRex.ReceiverSettings;
using LanraRex.SettingScreen;
using NUnit.Framework;

namespace LanraRex.Tests
{
    /// <summary>
    /// Unit checks of the parsing, scaling, schedule, comparison, hex and framing rules, each run
    /// directly against the program's classes.
    /// </summary>
    public class RuleTests
    {
        static string Lines(string value, int count) { return string.Concat(Enumerable.Repeat(value + "\n", count)); }

        [Test]
        public void ReceiverDumpReadsSignedValuesMissingLabelsAndScalesPackets()
        {
            // Since 4294967196 is 2^32 − 100, the unsigned text must come back as signed −100; the
            // 60 lines fill the signal array.
            string dump = "ADCGain\n2\nInput Signal\n" + Lines("4294967196", 60) + "EVM\n16384\nFrameDetectionState\nFRAME_LOCKED\n"
                + "New Packet\nTransmitter ID\n7\nPressure\n32768\nTemperature\n100\nCRC\n4660\nCalcCRC\n4661\nCRC Error\n1\nSignal Error\n3277\n";
            // This dump uses CRLF line endings and the one at 280 uses plain LF, so both kinds
            // must parse.
            var p = new ReceiverOperatingParameters(dump.Replace("\n", "\r\n"));
            Assert.That(p.ADCGain, Is.EqualTo(2));
            Assert.That(p.rawSignal, Is.All.EqualTo(-100));
            // The dump has no lock-signal label, yet LockSignal must still hold 60 entries.
            Assert.That(p.LockSignal, Has.Length.EqualTo(60).And.All.EqualTo(-1 / 65536.0));
            // The value 16384 must read as 50 percent, which fits 16384 / 32768 × 100.
            Assert.That(p.ErrorVectorMagnitude_percent[0], Is.EqualTo(50).Within(0.01));
            Assert.That(p.FrameDetectionState.Trim(), Is.EqualTo("FRAME_LOCKED"));
            Assert.That(p.packet.transmitterID, Is.EqualTo(7));
            Assert.That(p.packet.pressure, Is.EqualTo(100));
            Assert.That(p.packet.temperature, Is.EqualTo(28.8).Within(1e-9));
            Assert.That(p.packet.CRC, Is.EqualTo(4660));
            Assert.That(p.packet.isCRCError, Is.True);
            Assert.That(p.packet.RMS_SignalError, Is.EqualTo(10).Within(0.01));

            // CRC and CalcCRC still differ in this dump, so isCRCError must follow the CRC Error
            // field rather than a comparison of the two.
            var good = new ReceiverOperatingParameters(dump.Replace("CRC Error\n1", "CRC Error\n0"));
            Assert.That(good.packet.isCRCError, Is.False);
            // Without a "New Packet" label, no packet may be reported.
            Assert.That(new ReceiverOperatingParameters("ADCGain\n1\n").isNewPacketReceived, Is.False);
            // A line that is not a number among the signal values must throw.
            Assert.Throws<FormatException>(() => new ReceiverOperatingParameters("Input Signal\n12\nabc\n"));
        }

        /// <summary>
        /// The timestamp is fixed; only the id and payload vary between entries.
        /// </summary>
        static RawLogEntry Raw(int id, uint payload) { return new RawLogEntry { logEntryID = id, logEntryTime = new DateTime(2026, 12, 1), logEntryPayload = payload }; }

        /// <summary>
        /// Single throws when the named value is missing or appears twice, which fails the test.
        /// </summary>
        static double Value(LogEntry entry, string name) { return entry.logValues.Single(v => v.valueName == name).scaledValue; }

        [Test]
        public void TransmitterLogEntriesAreDecodedAndScaledAndUnknownIdsSkipped()
        {
            // Id 42 is unknown and dropped, so five inputs give four entries. Ids 0, 3, 4 and 10
            // map to PowerUp, TransmissionEvent, AquisitionEvent and Delta Pressure Negative
            // Event.
            LogEntry[] entries = new TransmitterLogParser().ParseRawLogs(new[] {
                Raw(0, (3u << 16) | 255), Raw(42, 0), Raw(3, (1024u << 16) | (51u << 8) | 255), Raw(4, (49152u << 16) | 2024), Raw(10, (8192u << 16) | 24) });
            Assert.That(entries.Select(e => e.EventName), Is.EqualTo(new[] { "PowerUp", "TransmissionEvent", "AquisitionEvent", "Delta Pressure Negative Event" }));
            Assert.That(Value(entries[0], "resetbits"), Is.EqualTo(3));
            Assert.That(Value(entries[0], "vBatIdle"), Is.EqualTo(40).Within(1e-9));
            Assert.That(Value(entries[1], "Zout"), Is.EqualTo(1.2).Within(1e-9));
            Assert.That(Value(entries[1], "vBatTx"), Is.EqualTo(8).Within(1e-9));
            // Pressure fits (raw − 16384) × 100 / 16384, so 49152 gives 200 and 8192 gives −50.
            // Temperature fits (raw − 1024) / 20, so 2024 gives 50 and 24 gives −50.
            Assert.That(Value(entries[2], "Pressure"), Is.EqualTo(200));
            Assert.That(Value(entries[2], "Temperature"), Is.EqualTo(50).Within(1e-9));
            Assert.That(Value(entries[3], "Pressure"), Is.EqualTo(-50));
            Assert.That(Value(entries[3], "Temperature"), Is.EqualTo(-50).Within(1e-9));
        }

        [Test]
        public void ReceiverLogEntriesAreDecodedAndScaled()
        {
            // The first payload puts pressure in bits 16–31, a byte in bits 8–15, the TxID in bits
            // 1–7 and the CRC error flag in bit 0. Id 99 is unknown and dropped.
            LogEntry[] entries = new ReceiverLogParser().ParseRawLogs(new[] {
                Raw(4, (32768u << 16) | (100u << 8) | (7u << 1) | 1), Raw(0x0A, (3277u << 16) | 500), Raw(99, 0) });
            Assert.That(entries.Select(e => e.EventName), Is.EqualTo(new[] { "PayloadRecoveredEvent", "RecoverPayloadLost" }));
            Assert.That(Value(entries[0], "Pressure"), Is.EqualTo(100));
            Assert.That(Value(entries[0], "Temperature"), Is.EqualTo(28.8).Within(1e-9));
            Assert.That(Value(entries[0], "TxID Received"), Is.EqualTo(7));
            Assert.That(Value(entries[0], "isCRCError"), Is.EqualTo(1));
            // The value 3277 must read as 10 percent, close to 3277 / 32768 × 100.
            Assert.That(entries[1].logValues.First(v => v.valueName.StartsWith("Signal Error")).scaledValue, Is.EqualTo(10).Within(0.01));
        }

        [Test]
        public void ScheduleFromTheScreenGivesTheBatteryEstimate()
        {
            // The invariant culture fixes the comma group separator and the decimal point that
            // "2,491.16" expects.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            var view = new FakeTransmitterSettingsView();
            new TransmitterSettingPresenter(view);
            view.Schedule = new TransmissionScheduleGUIData { rate1 = "every 10 Minutes" };
            view.EstimateBattery();
            // One stage that runs until the battery is empty.
            Assert.That(view.Calls.Last(), Is.EqualTo("battery:732.93"));
            view.Schedule = new TransmissionScheduleGUIData { rate1 = "every 3 Minutes", rate1DurationHours = "24", rate2 = "every 1 Hours", rate2Enabled = true };
            view.EstimateBattery();
            // 24 hours at 3 minutes (480 wake-ups), then hourly on what is left.
            Assert.That(view.Calls.Last(), Is.EqualTo("battery:2,491.16"));
            // A rate with no number must leave the previous estimate as the last recorded call.
            view.Schedule = new TransmissionScheduleGUIData { rate1 = "every x Minutes" };
            view.EstimateBattery();
            Assert.That(view.Calls.Last(), Is.EqualTo("battery:2,491.16"));
        }

        [Test]
        public void ReadBackThatDiffersFailsVerification()
        {
            // Equals ignores spaces in the serial number and ProgrammedBy and ignores
            // ProgrammedDate, but a different Modbus address makes it fail.
            var written = new ReceiverSettingsParams { Serialnumber = "RX 1", ProgrammedBy = "a b", modbusAddress = 3, txID = 4 };
            Assert.That(written.Equals(new ReceiverSettingsParams { Serialnumber = "RX1", ProgrammedBy = "ab", modbusAddress = 3, txID = 4, ProgrammedDate = "x" }), Is.True);
            Assert.That(written.Equals(new ReceiverSettingsParams { Serialnumber = "RX1", ProgrammedBy = "ab", modbusAddress = 5, txID = 4 }), Is.False);

            // The SerialPort is never opened; only the settings' fields are used.
            var settings = new TransmitterSettings(new SerialPort()) { SerialNumber = "TX1", TransmitterID = 5 };
            var before = new TrasmitterOperatingParameters(settings);
            Assert.That(before.Equals(new TrasmitterOperatingParameters(settings)), Is.True);
            // Changing one schedule stage after the snapshot must make the comparison fail.
            settings.AcquisitionSchedule[3] = new PressureSchedule { period = 150 };
            Assert.That(before.Equals(new TrasmitterOperatingParameters(settings)), Is.False);
            // The stage is restored from the snapshot so that only TransmitterID differs in the
            // next check.
            settings.AcquisitionSchedule[3] = before.AcquisitionSchedule[3];
            settings.TransmitterID = 6;
            Assert.That(before.Equals(new TrasmitterOperatingParameters(settings)), Is.False);
        }

        [Test]
        public void HexFileGivesWordAddressesAndRejectsEarlyEndOfFile()
        {
            // The type-04 record sets the upper address to 0x0001, so data at 0x0010 is byte
            // 0x10010, word address 0x8008, and the next four bytes are at 0x800A. The bytes 01 02
            // 03 04 become 0x04030201.
            PIC_FlashMemory[] memory = new Intel32HexParcer().ParseRawHexFile(":020000040001F9\n:0800100001020304AABBCCDDD0\n:00000001FF\n");
            Assert.That(memory.Select(m => m.address), Is.EqualTo(new uint[] { 0x8008, 0x800A }));
            Assert.That(memory.Select(m => m.data), Is.EqualTo(new uint[] { 0x04030201, 0xDDCCBBAA }));
            // An EOF record before a data record throws a plain Exception.
            var error = Assert.Throws<Exception>(() => new Intel32HexParcer().ParseRawHexFile(":00000001FF\n:0400000001020304F2\n"));
            StringAssert.StartsWith("EOF record found before end", error.Message);

            string file = Path.GetTempFileName();
            File.WriteAllText(file, ":00000001FF\n:0400000001020304F2\n");
            var view = new FakeBootloaderView { HexFile = file };
            new BootloaderPresenter(view);
            view.SelectHexFile();
            Assert.That(view.Calls, Does.Contain("message:Error Parsing Program File. Please Try Again"));
            view.Start();
            // The view has no Port set, so Start stops with this message before flashing.
            Assert.That(view.Calls.Last(), Is.EqualTo("message:Please Select Comport"));
            File.Delete(file);
        }

        [Test]
        public void BootloaderFramesCarryChecksumAndEscapeMarkers()
        {
            // The frame starts with 247 and ends with 13. Address 0x800 is sent low byte first, as
            // 0 then 8.
            Assert.That(BootLoaderSerialCommands.BuildBootloaderMessage(BootLoaderCommands.ErasePage, 0x800),
                Is.EqualTo(new byte[] { 247, 0, 0, 16, 0, 8, 0, 0, 0x18, 0x68, 13 }));
            // Address 0xF70D contains both marker values, and each is sent as 246 followed by the
            // byte XOR 0x20: 13 becomes 246, 45 and 247 becomes 246, 215.
            Assert.That(BootLoaderSerialCommands.BuildBootloaderMessage(BootLoaderCommands.ErasePage, 0xF70D),
                Is.EqualTo(new byte[] { 247, 0, 0, 16, 246, 45, 246, 215, 0, 0, 0x14, 0x69, 13 }));
            Assert.That(BootLoaderSerialCommands.Parse_16BitArrayResponce(new byte[] { 0, 0, 3, 0, 2, 5, 8 }), Is.EqualTo(512));
            // A one-byte response throws, and so does a null one.
            Assert.Throws<Exception>(() => BootLoaderSerialCommands.Parse_16BitArrayResponce(new byte[] { 6 }));
            Assert.Throws<Exception>(() => BootLoaderSerialCommands.Parse_32BitArrayResponce(null));
        }
    }
}
