/*
 * Turns raw transmitter event records into LogEntry objects with named, scaled values for the CSV
 * writers. ParseRawLogs sends each record to a decoder chosen by its numeric event ID. Every
 * decoder copies the record time and sets a display name. Decoders for events that carry data also
 * unpack bit fields from the payload and scale them to engineering units. Acquisition events and
 * both delta pressure events share one layout, with pressure in the upper 16 bits and temperature
 * in the lower 16 bits. Transmission events and the two error events carry battery voltage bytes
 * in the low 16 bits.
 */
using System.Collections.Generic;
using System.Linq;

namespace LanraRex.LogDownloader
{
    /// <summary>
    /// Class is to parse data from the Transmitter Event Log
    /// </summary>
    public class TransmitterLogParser
    {
        public enum EventLogTypes
        {
            powerUp = 0,
        }
        /// <summary>
        /// The output keeps input order and holds one entry per record whose ID is 0 to 10. Records
        /// with any other ID are skipped without an error, so the result can be shorter than the
        /// input. An empty input returns an empty array.
        /// </summary>
        public LogEntry[] ParseRawLogs(RawLogEntry[] rawLogEntries)
        {
            List<LogEntry> parsedLogCollection = new List<LogEntry>();
            // This first instance is only a placeholder. Each case replaces it with a new entry
            // before adding it, so no two items in the list share an object.
            LogEntry newLogEntry = new LogEntry();
            foreach (RawLogEntry rawLogEntry in rawLogEntries)
            {
            

                switch (rawLogEntry.logEntryID)
                {
                    case 0: //POWERUP
                        newLogEntry = this.ParsePowerUpEntry(rawLogEntry);
                        parsedLogCollection.Add(newLogEntry);
                        break;
                    case 1: //SETTIME
                        newLogEntry = this.ParseSetTimeEvent(rawLogEntry);
                        parsedLogCollection.Add(newLogEntry);
                        break;
                    case 2: //SETCONFIG
                        newLogEntry = this.ParseSetConfigurationEvent(rawLogEntry);
                        parsedLogCollection.Add(newLogEntry);
                        break;

                    case 3: //TRANSMISSION
                        newLogEntry = this.ParseTransmissionEvent(rawLogEntry);
                        parsedLogCollection.Add(newLogEntry);
                        break;

                    case 4: //ACQUISTIONS
                        newLogEntry = this.ParseAcquisitionEvent(rawLogEntry);
                        parsedLogCollection.Add(newLogEntry);
                        break;
                    case 5: //ACQUISITIONERROR
                        newLogEntry = this.ParseAquisitionError(rawLogEntry);
                        parsedLogCollection.Add(newLogEntry);
                        break;

                    case 6: //TRANSMISSIONERROR
                        newLogEntry = this.ParseTransmissionErrorEvent(rawLogEntry);
                        parsedLogCollection.Add(newLogEntry);
                        break;
                    case 7: //ENTER SLEEP COMMAND EVENT
                        newLogEntry = this.ParseEnterSleepCommandEvent(rawLogEntry);
                        parsedLogCollection.Add(newLogEntry);
                        break;
                    case 8: // WAKE UP COMMAND EVENT
                        newLogEntry = this.ParseWakeUpCommandEvent(rawLogEntry);
                        parsedLogCollection.Add(newLogEntry);
                        break;
                    case 9: // DELTA PRESSURE POSITIVE EVENT
                    newLogEntry = this.ParseDeltaPressurePositiveEvent(rawLogEntry);
                    parsedLogCollection.Add(newLogEntry);
                        break;
                    case 10: // DELTA PRESSURE NEGATIVE EVENT
                    newLogEntry = this.ParseDeltaPressureNegativeEvent(rawLogEntry);
                    parsedLogCollection.Add(newLogEntry);
                        break;
                }
            }

            return (parsedLogCollection.ToArray());

        }

        /// <summary>
        /// Uses the same layout and scaling as ParseAcquisitionEvent; only the event name differs.
        /// </summary>
        private LogEntry ParseDeltaPressureNegativeEvent(RawLogEntry rawLogEntry)
        {
           LogEntry logEntry = new LogEntry();
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            logEntry.EventName = "Delta Pressure Negative Event";

            double minPressure = 0;
            double maxPressure = 200;

            LogValue pressureValue = new LogValue();
            pressureValue.valueName = "Pressure";
            pressureValue.value = (rawLogEntry.logEntryPayload >> 16) & 0xFFFF;
            // Maps the 16-bit code straight onto 0 to 200 bar, with 16384 as the zero point and
            // 32768 counts spanning the full range. A code of 16384 gives 0 bar, 32768 gives 100
            // bar and 49152 gives 200 bar. Subtracting the double 16384d makes the arithmetic
            // floating point, so a code below 16384 gives a negative pressure instead of wrapping
            // around.
            pressureValue.scaledValue = ((pressureValue.value - 16384d) * (maxPressure - minPressure) / 32768) + minPressure;
            pressureValue.units = "Bar";

            LogValue temperatureValue = new LogValue();
            temperatureValue.valueName = "Temperature";
            temperatureValue.value = (rawLogEntry.logEntryPayload & 0xFFFF);
            // Temperature is 0.05 °C per count, shifted by an offset: code 24 gives -50 °C, 1024
            // gives 0 °C and 2024 gives +50 °C.
            temperatureValue.scaledValue = ((double)(temperatureValue.value - 24) * 0.05) - 50;
            temperatureValue.units = "Celcius";


            logEntry.logValues = new LogValue[] { pressureValue, temperatureValue };
            return logEntry;
        }

        /// <summary>
        /// Decodes the same way as ParseDeltaPressureNegativeEvent; only the event name differs.
        /// </summary>
        private LogEntry ParseDeltaPressurePositiveEvent(RawLogEntry rawLogEntry)
        {
            LogEntry logEntry = new LogEntry();
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            logEntry.EventName = "Delta Pressure Positive Event";

            double minPressure = 0;
            double maxPressure = 200;

            LogValue pressureValue = new LogValue();
            pressureValue.valueName = "Pressure";
            pressureValue.value = (rawLogEntry.logEntryPayload >> 16) & 0xFFFF;
            pressureValue.scaledValue = ((pressureValue.value - 16384d) * (maxPressure - minPressure) / 32768) + minPressure;
            pressureValue.units = "Bar";

            LogValue temperatureValue = new LogValue();
            temperatureValue.valueName = "Temperature";
            temperatureValue.value = (rawLogEntry.logEntryPayload & 0xFFFF);
            temperatureValue.scaledValue = ((double)(temperatureValue.value - 24) * 0.05) - 50;
            temperatureValue.units = "Celcius";

            logEntry.logValues = new LogValue[] { pressureValue, temperatureValue };
            return logEntry;
        }

        /// <summary>
        /// The low byte of the payload holds the idle battery voltage. It is scaled by multiplying
        /// it with the factor that CalculateScaleValue(0, 40, 8) returns.
        /// </summary>
        private LogEntry ParsePowerUpEntry(RawLogEntry rawLogEntry)
        {
            LogEntry logEntry = new LogEntry();
            logEntry.EventName = "PowerUp";
            logEntry.eventDateTime = rawLogEntry.logEntryTime;

            LogValue resetBitLogValue = new LogValue();
            resetBitLogValue.valueName = "resetbits";
            ushort resetBitValue = (ushort)(rawLogEntry.logEntryPayload >> 16);
            resetBitLogValue.value = resetBitValue;
            resetBitLogValue.scaledValue = resetBitValue;

            LogValue vBatIdlelogValue = new LogValue();
            vBatIdlelogValue.valueName = "vBatIdle";
            // The 0xFF mask keeps only bits 0 to 7, so the ushort cast below loses nothing.
            uint vBatIdleVal = (rawLogEntry.logEntryPayload & 0xFF);
            vBatIdlelogValue.value = (ushort)vBatIdleVal;
            vBatIdlelogValue.units = "Volts";
            vBatIdlelogValue.scaleFactor = vBatIdlelogValue.CalculateScaleValue(0, 40, 8);
            vBatIdlelogValue.scaledValue = vBatIdlelogValue.scaleFactor * vBatIdlelogValue.value;

            logEntry.logValues = new LogValue[] { resetBitLogValue, vBatIdlelogValue };
            return logEntry;
        }

        /// <summary>
        /// The set-time, set-configuration, sleep and wake-up decoders all work the same way: they
        /// record only the time and a name and do not read the payload.
        /// </summary>
        private LogEntry ParseSetTimeEvent(RawLogEntry rawLogEntry)
        {
            LogEntry logEntry = new LogEntry();
            logEntry.EventName = "SetTimeEvent";
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            return logEntry;
           
        }

        private LogEntry ParseSetConfigurationEvent(RawLogEntry rawLogEntry)
        {
            LogEntry logEntry = new LogEntry();
            logEntry.EventName = "SetConfigurationEvent";
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            return logEntry;
        }

        /// <summary>
        /// Splits the payload into three fields: Zout in the upper 16 bits, vBatTx in bits 8 to 15,
        /// and vBatIdle in bits 0 to 7.
        /// </summary>
        private LogEntry ParseTransmissionEvent(RawLogEntry rawLogEntry)
        {
            LogEntry logEntry = new LogEntry();
            logEntry.EventName = "TransmissionEvent";
            logEntry.eventDateTime = rawLogEntry.logEntryTime;

            LogValue ZoutlogValue = new LogValue();
            ZoutlogValue.valueName = "Zout";
            ZoutlogValue.units = "ohms";
            ZoutlogValue.value = (ushort)(rawLogEntry.logEntryPayload >> 16);
            // The ushort cast of the shifted payload keeps bits 16 to 31. Each count is worth
            // 2.4/2048, so a code of 2048 gives 2.4 and a code of 1024 gives 1.2.
            ZoutlogValue.scaledValue = ZoutlogValue.value * 2.4 / 2048;
            
            LogValue vBatTxlogValue = new LogValue();
            vBatTxlogValue.valueName = "vBatTx";
            vBatTxlogValue.value = (rawLogEntry.logEntryPayload >> 8) & 0xFF;
            // Both battery bytes use the same factor from CalculateScaleValue(0, 40, 8), so equal
            // codes always give equal voltages.
            vBatTxlogValue.scaleFactor = vBatTxlogValue.CalculateScaleValue(0, 40, 8);
            vBatTxlogValue.scaledValue = vBatTxlogValue.scaleFactor * vBatTxlogValue.value;
            vBatTxlogValue.units = "Volts";

            LogValue vBatIdlelogValue = new LogValue();
            vBatIdlelogValue.valueName = "vBatIdle";
            vBatIdlelogValue.value = rawLogEntry.logEntryPayload & 0xFF;
            vBatIdlelogValue.scaleFactor = vBatIdlelogValue.CalculateScaleValue(0, 40, 8);
            vBatIdlelogValue.scaledValue = vBatIdlelogValue.scaleFactor * vBatIdlelogValue.value;
            vBatIdlelogValue.units = "Volts";


            logEntry.logValues = new LogValue[] { ZoutlogValue, vBatTxlogValue, vBatIdlelogValue };
            return logEntry;
        }

        /// <summary>
        /// This is the layout shared with both delta pressure events; the scaling is traced in
        /// ParseDeltaPressureNegativeEvent.
        /// </summary>
        private LogEntry ParseAcquisitionEvent(RawLogEntry rawLogEntry)
        {
            LogEntry logEntry = new LogEntry();
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            logEntry.EventName = "AquisitionEvent";

            double minPressure = 0;
            double maxPressure = 200;
            
            LogValue pressureValue = new LogValue();
            pressureValue.valueName = "Pressure";
            pressureValue.value = (rawLogEntry.logEntryPayload >> 16) & 0xFFFF;
            pressureValue.scaledValue = ((pressureValue.value - 16384d) * (maxPressure - minPressure) / 32768) + minPressure;
            pressureValue.units = "Bar";

            LogValue temperatureValue = new LogValue();
            temperatureValue.valueName = "Temperature";
            temperatureValue.value = (rawLogEntry.logEntryPayload & 0xFFFF);
            temperatureValue.scaledValue = ((double)(temperatureValue.value - 24) * 0.05) - 50;
            temperatureValue.units = "Celcius";

            logEntry.logValues = new LogValue[] { pressureValue , temperatureValue };
            return logEntry;
         
        }

        /// <summary>
        /// Uses the same two-byte battery layout as the low half of a transmission event, with
        /// vBatTx in bits 8 to 15 and vBatIdle in bits 0 to 7, but has no Zout field.
        /// </summary>
        private LogEntry ParseAquisitionError(RawLogEntry rawLogEntry)
        {
            LogEntry logEntry = new LogEntry();
            logEntry.EventName = "AquisitionError";
            logEntry.eventDateTime = rawLogEntry.logEntryTime;


            LogValue vBatTxlogValue = new LogValue();
            vBatTxlogValue.valueName = "vBatTx";
            vBatTxlogValue.value = ((rawLogEntry.logEntryPayload >> 8) & 0xFF);
            vBatTxlogValue.bitSize = 8;
            vBatTxlogValue.scaleFactor = vBatTxlogValue.CalculateScaleValue(0, 40, 8);
            vBatTxlogValue.scaledValue = vBatTxlogValue.scaleFactor * vBatTxlogValue.value;
            vBatTxlogValue.units = "Volts";

            LogValue vBatIdlelogValue = new LogValue();
            vBatIdlelogValue.valueName = "vBatIdle";
            vBatIdlelogValue.value = (rawLogEntry.logEntryPayload & 0xFF);
            vBatIdlelogValue.scaleFactor = vBatIdlelogValue.CalculateScaleValue(0, 40, 8);
            vBatIdlelogValue.scaledValue = vBatIdlelogValue.scaleFactor * vBatIdlelogValue.value;
            vBatIdlelogValue.units = "Volts";

            logEntry.logValues = new LogValue[] { vBatTxlogValue, vBatIdlelogValue };

            
            return logEntry;
        }

        /// <summary>
        /// Decodes exactly like ParseAquisitionError. Only the event name differs, so the CSV
        /// output can tell the two errors apart by name alone.
        /// </summary>
        private LogEntry ParseTransmissionErrorEvent(RawLogEntry rawLogEntry)
        {
            LogEntry logEntry = new LogEntry();
            logEntry.EventName = "TransmissionError";
            logEntry.eventDateTime = rawLogEntry.logEntryTime;


            LogValue vBatTxlogValue = new LogValue();
            vBatTxlogValue.valueName = "vBatTx";
            vBatTxlogValue.value = ((rawLogEntry.logEntryPayload >> 8) & 0xFF);
            vBatTxlogValue.bitSize = 8;
            vBatTxlogValue.scaleFactor = vBatTxlogValue.CalculateScaleValue(0, 40, 8);
            vBatTxlogValue.scaledValue = vBatTxlogValue.scaleFactor * vBatTxlogValue.value;
            vBatTxlogValue.units = "Volts";

            LogValue vBatIdlelogValue = new LogValue();
            vBatIdlelogValue.valueName = "vBatIdle";
            vBatIdlelogValue.value = (rawLogEntry.logEntryPayload & 0xFF);
            vBatIdlelogValue.scaleFactor = vBatIdlelogValue.CalculateScaleValue(0, 40, 8);
            vBatIdlelogValue.scaledValue = vBatIdlelogValue.scaleFactor * vBatIdlelogValue.value;
            vBatIdlelogValue.units = "Volts";

            logEntry.logValues = new LogValue[] { vBatTxlogValue, vBatIdlelogValue };
            return logEntry;
            
           
        }

        private LogEntry ParseEnterSleepCommandEvent(RawLogEntry rawLogEntry)
        {
            LogEntry logEntry = new LogEntry();
            logEntry.EventName = "Sleep Command Event";
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            return logEntry;
        }

        private LogEntry ParseWakeUpCommandEvent(RawLogEntry rawLogEntry)
        {
            LogEntry logEntry = new LogEntry();
            logEntry.EventName = "Wake up Command Event";
            logEntry.eventDateTime = rawLogEntry.logEntryTime;
            return logEntry;
        }
    }
}
