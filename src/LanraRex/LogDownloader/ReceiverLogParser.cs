/*
 * Turns raw receiver log records into named, scaled values for display and CSV output.
 * ParseRawLogs walks the records in order and passes each one, by its entry ID, to one private
 * decoder. That decoder copies the timestamp, names the event and splits the packed payload into
 * LogValue fields by shifting and masking. The decoders share the gain field: the Gain and
 * PowerSignal decoders store into it and the two Vrms decoders divide by it. So their results
 * depend on which of those records came earlier in the same array, and on earlier calls if one
 * parser instance is reused.
 */
using System;
using System.Collections.Generic;
using LanraRex.Utilities;
using Utilities;

namespace LanraRex.LogDownloader
{
    public class ReceiverLogParser
    {
        /// <summary>
        /// Last gain value seen, kept across calls to ParseRawLogs on this instance. The
        /// PayloadStats2, PotentialSyncLost and RecoverPayloadLost decoders write it from the low
        /// 16 payload bits, and the PayloadStats3 and PayloadStats4 decoders read it. It stays 0.0
        /// until one of the writers has run.
        /// </summary>
        double gain = 0.0;

        public ReceiverLogParser()
        {
        }

        /// <summary>
        /// Parses the raw logs.
        /// </summary>
        /// <param name="rawLogsEntries">The raw logs entries.</param>
        public LogEntry[] ParseRawLogs(RawLogEntry[] rawLogsEntries)
        {
            
            // The output keeps the input order, with one entry per recognised record. An empty
            // input gives an empty array, and a null input throws when the foreach starts.
            var logEntriesCollection = new List<LogEntry>();
            LogEntry logEntry = new LogEntry();

           foreach (RawLogEntry entry in rawLogsEntries)
            {
                // IDs with no matching case fall through the switch and are skipped with no entry,
                // so the output can be shorter than the input.
                switch (entry.logEntryID)
                {
                    #region Tool States
                    case 0x00:
                        {
                            logEntry = ParsePowerUpEntry(entry);
                            logEntriesCollection.Add(logEntry);
                            break;
                        }
                        
                    case 0x01:
                        {
                            logEntry = ParseSetTimeEvent(entry);
                            logEntriesCollection.Add(logEntry);
                            break;
                        }
                    case 0x02:
                        {
                            logEntry = ParseSetConfigurationEvent(entry);
                            logEntriesCollection.Add(logEntry);
                            break;
                        }

                    #endregion

                    #region Sync Lost Events
                    case 0x0003:
                        {
                            logEntry = ParseFalseSyncEvent(entry);
                            logEntriesCollection.Add(logEntry);
                            break;
                        }
                    case 0x0004:
                        {
                            logEntry = ParsePayloadRecoveredEvent(entry);
                            logEntriesCollection.Add(logEntry);
                            break;
                        }

                    #endregion

                    #region Payload Stats
                    case 0x0005:
                        {
                            logEntry = ParsePayloadInfomation1Event(entry);
                            logEntriesCollection.Add(logEntry);
                            break;
                        }

                    case 0x0006:
                        {
                            logEntry = ParsePayloadInfomation2Event(entry);
                            logEntriesCollection.Add(logEntry);
                            break;
                        }
                    case 0x0007:
                        {
                            logEntry = ParsePayloadInfomation3Event(entry);
                            logEntriesCollection.Add(logEntry);
                            break;
                        }
                    case 0x0008:
                        {
                            logEntry = ParsePayloadInfomation4Event(entry);
                            logEntriesCollection.Add(logEntry);
                            break;
                        }
                    #endregion

                    // PotentialSyncLost and RecoverPayloadLost records share one layout: signal
                    // error in the high half of the payload and a power value in the low half.
                    case 0x0009:
                        {
                            logEntry = ParsePotentialSyncLostEvent(entry);
                            logEntriesCollection.Add(logEntry);
                            break;
                        }
                    case 0x000A:
                        {
                            logEntry = ParseReceoverPayloadLost(entry);
                            logEntriesCollection.Add(logEntry);
                            break;
                        }

                }

            }

            return logEntriesCollection.ToArray();
        }

        /// <summary>
        /// Parses the receover payload lost.
        /// </summary>
        /// <param name="rawLogEntry">The raw log entry.</param>
        private LogEntry ParseReceoverPayloadLost(RawLogEntry rawLogEntry)
        {
            var logEntry = new LogEntry();
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            logEntry.EventName = "RecoverPayloadLost";
            var signalErrorPercent = new LogValue();
            signalErrorPercent.valueName = "Signal Error [%]";
            // Signal error is the high 16 bits read as a fraction of 32768: raw 16384 gives 16384
            // / 32768 * 100 = 50 %, and raw values above 32768 give more than 100 %.
            signalErrorPercent.value = ((rawLogEntry.logEntryPayload >> 16) & 0xFFFF);
            signalErrorPercent.scaledValue = (signalErrorPercent.value / 32768.0) * 100;
            signalErrorPercent.units = "";

            var powerSignal = new LogValue();
            powerSignal.valueName = "PowerSignal";
            powerSignal.value = (ushort)(rawLogEntry.logEntryPayload & 0xFFFF);
            powerSignal.scaledValue = powerSignal.value;
            powerSignal.units = "";
            // The power value is what this record stores into the shared gain that the Vrms
            // decoders divide by.
            gain = powerSignal.scaledValue;
            logEntry.logValues = new LogValue[] { powerSignal, signalErrorPercent };

            return logEntry;
        }

        /// <summary>
        /// Parses the potential sync lost event.
        /// </summary>
        /// <param name="rawLogEntry">The raw log entry.</param>
        private LogEntry ParsePotentialSyncLostEvent(RawLogEntry rawLogEntry)
        {
            var logEntry = new LogEntry();
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            logEntry.EventName = "PotentialSyncLostEvent";
            var signalErrorPercent = new LogValue();
            signalErrorPercent.valueName = "Signal Error [%]";
            signalErrorPercent.value = ((rawLogEntry.logEntryPayload >> 16) & 0xFFFF);
            signalErrorPercent.scaledValue = (signalErrorPercent.value / 32768.0) * 100;
            signalErrorPercent.units = "";

            var powerSignal = new LogValue();
            powerSignal.valueName = "PowerSignal";
            powerSignal.value = (ushort)(rawLogEntry.logEntryPayload & 0xFFFF);
            powerSignal.scaledValue = powerSignal.value;
            powerSignal.units = "";
            // Same layout and same gain update as RecoverPayloadLost; only the event name differs.
            gain = powerSignal.scaledValue;
            logEntry.logValues = new LogValue[] { powerSignal, signalErrorPercent };

            return logEntry;
        }

        /// <summary>
        /// Parses the payload infomation4 event.
        /// </summary>
        /// <param name="rawLogEntry">The raw log entry.</param>
        private LogEntry ParsePayloadInfomation4Event(RawLogEntry rawLogEntry)
        {
            double vrms = 0.0;
            var logEntry = new LogEntry();
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            logEntry.EventName = "PayloadStats4";

            var vrmsSignal = new LogValue();
            vrmsSignal.valueName = "Vrms Signal ";
            // The whole payload is the reading; no bits are masked off. A zero reading is raised
            // to 1, as in PayloadStats3, because Math.Log10(0) would give negative infinity.
            vrmsSignal.value = rawLogEntry.logEntryPayload;
            if(vrmsSignal.value == 0)
            {
                vrmsSignal.value = 1;
            }

            vrms = vrmsSignal.value;
            vrms = vrms / 60;
            // The raw value is divided by 60, multiplied by the square of 5 / 65536 / gain,
            // square-rooted and turned into decibels with 20 * log10. Worked: raw 60 with gain 1
            // gives (5/65536)^2, whose root is about 7.63e-5, which is about -82.35 dBV. A larger
            // gain lowers the result by 20 * log10(gain) dB, so gain 10 subtracts 20 dB.
            vrms = vrms * (5.0 / Math.Pow(2, 16) / gain) * (5 / Math.Pow(2, 16) / gain);
            vrms = Math.Sqrt(vrms);
            vrms = Math.Log10(vrms) * 20;
            vrmsSignal.scaledValue = vrms;
            vrmsSignal.units = "dbV";

            logEntry.logValues = new LogValue[] { vrmsSignal };

            return logEntry;
        }

        /// <summary>
        /// Parses the payload infomation3 event.
        /// </summary>
        /// <param name="rawLogEntry">The raw log entry.</param>
        private LogEntry ParsePayloadInfomation3Event(RawLogEntry rawLogEntry)
        {
            double vrms = 0.0;
            var logEntry = new LogEntry();
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            logEntry.EventName = "PayloadStats3";

            var vrmsSignal = new LogValue();
            vrmsSignal.valueName = "Vrms Noise ";
            vrmsSignal.value = rawLogEntry.logEntryPayload;
            // A zero reading is raised to 1 because Math.Log10(0) would give negative infinity.
            // With gain 1 this floor comes out near -100.1 dBV.
            if(vrmsSignal.value == 0)
            {
                vrmsSignal.value = 1;
            }

            // Same scaling chain as PayloadStats4, applied to the noise reading.
            vrms = vrmsSignal.value;
            vrms = vrms / 60;
            vrms = vrms * (5.0 / Math.Pow(2, 16) / gain) * (5 / Math.Pow(2, 16) / gain);
            vrms = Math.Sqrt(vrms);
            vrms = Math.Log10(vrms) * 20;
            vrmsSignal.scaledValue = vrms;
            vrmsSignal.units = "dbV";

            logEntry.logValues = new LogValue[] { vrmsSignal };

            return logEntry;
        }

        /// <summary>
        /// Parses the payload infomation2 event.
        /// </summary>
        /// <param name="rawLogEntry">The raw log entry.</param>
        private LogEntry ParsePayloadInfomation2Event(RawLogEntry rawLogEntry)
        {
            var logEntry = new LogEntry();
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            logEntry.EventName = "PayloadStats2";
            var signalErrorPercent = new LogValue();
            signalErrorPercent.valueName = "Signal Error [%]";
            // Same signal-error scaling as the sync-lost records: the high 16 bits over 32768,
            // times 100.
            signalErrorPercent.value = ((rawLogEntry.logEntryPayload >> 16) & 0xFFFF);
            signalErrorPercent.scaledValue = (signalErrorPercent.value / 32768.0) * 100;
            signalErrorPercent.units = "";

            var gainSetting = new LogValue();
            gainSetting.valueName = "Gain";
            gainSetting.value = (ushort)(rawLogEntry.logEntryPayload & 0xFFFF);
            gainSetting.scaledValue = gainSetting.value;
            gainSetting.units = "";
            // The low 16 bits are the gain. Storing it here sets the divisor that later
            // PayloadStats3 and PayloadStats4 records in the same array use.
            gain = gainSetting.scaledValue;
            logEntry.logValues = new LogValue[] { gainSetting, signalErrorPercent };

            return logEntry;
        }

        /// <summary>
        /// Parses the payload infomation1 event.
        /// </summary>
        /// <param name="rawLogEntry">The raw log entry.</param>
        private LogEntry ParsePayloadInfomation1Event(RawLogEntry rawLogEntry)
        {
            var logEntry = new LogEntry();
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            logEntry.EventName = "PayloadStats1";

            var lockSignal = new LogValue();

            lockSignal.valueName = "LockSignal";
            // The lock value is the high 16 bits. When IsBitSet(15) is true the value is shifted
            // right once, so 0x8002 becomes 0x4001 (16385); otherwise it is used unchanged.
            lockSignal.value = (ushort)((rawLogEntry.logEntryPayload >> 16) & 0xffff);
            if( lockSignal.value.IsBitSet(15))
            {
                lockSignal.value = lockSignal.value >> 1;
                lockSignal.scaledValue = lockSignal.value;
            }
            else
            {
                lockSignal.scaledValue = lockSignal.value;
            }

            lockSignal.units = "";

            var powerSignal = new LogValue();
            powerSignal.valueName = "PowerSignal";
            // Unlike the PayloadStats2 gain, this low-half power value does not update the shared
            // gain.
            powerSignal.value = (ushort)(rawLogEntry.logEntryPayload & 0xFFFF);
            powerSignal.scaledValue = powerSignal.value;
            powerSignal.units = "";

            logEntry.logValues = new LogValue[] { powerSignal, lockSignal };

            return logEntry;
        }

        /// <summary>
        /// Parses the payload recovered event.
        /// </summary>
        /// <param name="rawLogEntry">The raw log entry.</param>
        private LogEntry ParsePayloadRecoveredEvent(RawLogEntry rawLogEntry)
        {
            var logEntry = new LogEntry();
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            logEntry.EventName = "PayloadRecoveredEvent";

            // The local limits set the pressure span, so changing presMax or presMin rescales
            // every decoded pressure.
            double presMax = 200;
            double presMin = 0.0;


            var pressureRX = new LogValue();
            pressureRX.valueName = "Pressure";
            pressureRX.value = (ushort)((rawLogEntry.logEntryPayload >> 16) & 0xFFFF);
            // Pressure maps raw counts linearly with 16384 as the zero point, using (raw - 16384)
            // * 200 / 32768 + 0. So 16384 gives 0 bar, 32768 gives 100 bar, 0 gives -100 bar and
            // 65535 about 300 bar.
            pressureRX.scaledValue = ((pressureRX.value - 16384.0) * ((presMax) - (presMin)) / 32768.0) + presMin;
            pressureRX.units = "Bar";

            var temperatureRX = new LogValue();
            temperatureRX.valueName = "Temperature";
            temperatureRX.value = (ushort)((rawLogEntry.logEntryPayload >> 8) & 0xFF);
            // Temperature is bits 8 to 15. Raw 100 gives (1600 - 24) * 0.05 - 50 = 28.8 °C; the
            // range runs from -51.2 °C at raw 0 to 152.8 °C at raw 255.
            temperatureRX.scaledValue = ((temperatureRX.value * 16) - 24) * 0.05 - 50;
            temperatureRX.units = "Celcius";

            var txIDRX = new LogValue();
            txIDRX.valueName = "TxID Received";
            // Bits 1 to 7 hold the transmitter ID, so it ranges from 0 to 127.
            txIDRX.value = (ushort)((rawLogEntry.logEntryPayload >> 1) & 0x7F);
            txIDRX.scaledValue = txIDRX.value;
            txIDRX.units = "";

            var isCRCError = new LogValue();
            isCRCError.valueName = "isCRCError";
            // Bit 0 is the CRC flag, 0 or 1, copied unscaled.
            isCRCError.value = (ushort)((rawLogEntry.logEntryPayload & 0x1) );
            isCRCError.scaledValue = isCRCError.value;
            isCRCError.units = "";


            logEntry.logValues = new LogValue[] { pressureRX, temperatureRX, txIDRX, isCRCError };

            return logEntry;
        }

        /// <summary>
        /// Parses the false sync event. 
        /// </summary>
        /// <param name="rawLogEntry">The raw log entry.</param>
        private LogEntry ParseFalseSyncEvent(RawLogEntry rawLogEntry)
        {
            var logEntry = new LogEntry();
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            logEntry.EventName = "FalseSyncEvent";

            var lockSignal = new LogValue();
            lockSignal.valueName = "LockSignal";
            // Unlike PayloadStats1, the lock value here is used as read, with no bit-15
            // adjustment.
            lockSignal.value = (ushort)((rawLogEntry.logEntryPayload >> 16) & 0xFFFF);
            lockSignal.scaledValue = lockSignal.value;
            lockSignal.units = "";

            var powerSignal = new LogValue();
            powerSignal.valueName = "PowerSignal";
            powerSignal.value = (ushort)(rawLogEntry.logEntryPayload & 0xFFFF);
            powerSignal.scaledValue = powerSignal.value;
            powerSignal.units = "";

            logEntry.logValues = new LogValue[] { powerSignal, lockSignal };

            return logEntry;
           
        }

        /// <summary>
        /// Parses the set configuration event.
        /// </summary>
        /// <param name="rawLogEntry">The raw log entry.</param>
        private LogEntry ParseSetConfigurationEvent(RawLogEntry rawLogEntry)
        {
            // Configuration and set-time records carry only a name and timestamp; their payload is
            // not read and logValues is not assigned here.
            var logEntry = new LogEntry();
            logEntry.EventName = "SetConfigurationEvent";
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            return logEntry;
        }

        /// <summary>
        /// Parses the set time event.
        /// </summary>
        /// <param name="rawLogEntry">The raw log entry.</param>
        private LogEntry ParseSetTimeEvent(RawLogEntry rawLogEntry)
        {
            var logEntry = new LogEntry();
            logEntry.EventName = "SetTimeEvent";
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            return logEntry;
        }

        /// <summary>
        /// Parses the power up entry.
        /// </summary>
        /// <param name="rawLogEntry">The raw log entry.</param>
        private LogEntry ParsePowerUpEntry(RawLogEntry rawLogEntry)
        {
            var logEntry = new LogEntry();
            logEntry.EventName = "PowerUp";
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            var resetbits = new LogValue();
            resetbits.valueName = "resetbits";
            // The reset bits are the high 16 bits of the payload, kept unscaled.
            resetbits.value =(ushort)(rawLogEntry.logEntryPayload >> 16);
            resetbits.scaledValue = resetbits.value;

            var vBatIdle = new LogValue();
            vBatIdle.valueName = "vBatIdle";
            // Battery voltage comes from the low 8 bits only; bits 8 to 15 are not read by this
            // decoder. The factor from CalculateScaleValue is stored on the value as well as
            // multiplied into the raw byte.
            uint vBatIdleVal = (rawLogEntry.logEntryPayload & 0x000FF);
            vBatIdle.value = (ushort)vBatIdleVal;
            vBatIdle.units = "Volts";
            vBatIdle.scaleFactor = vBatIdle.CalculateScaleValue(0.0, 40.0, 8.0);
            vBatIdle.scaledValue = vBatIdle.scaleFactor * vBatIdle.value;

            logEntry.logValues = new LogValue[] { resetbits, vBatIdle };
            return logEntry;
        }
    }
}
