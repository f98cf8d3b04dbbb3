/*
 * Parses one receiver diagnostic dump: newline-separated text in which a line containing a label
 * is followed by one or more lines of unsigned decimal numbers. The constructor does all the work
 * in a fixed order. It reads every signal buffer and single value by label and derives gain-scaled
 * signals with RMS and peak-to-peak figures. It then builds the eye-diagram and constellation
 * arrays and fills the summary list. Finally it normalises several buffers in place and, when
 * present, decodes a gauge packet and the frame-detection state. Parsed numbers are reinterpreted
 * as signed 32-bit, and a missing label yields -1 values instead of an error.
 */
using System;
using System.Collections.Generic;
using Utilities;

namespace LanraRex
{
    /// <summary>
    /// This class handles stores the receiver's operating data from the CLI command, 'rxopparams'
    /// This is supposed to asyncronously collect the data so we don't worry about timing of collecting all the data
    /// </summary>
    public class ReceiverOperatingParameters
    {
        /// <summary>
        /// Sample count read for each time-domain buffer in the dump.
        /// </summary>
        const int defaultBufferSize = 60;
        public int operatingParamsBufferSize { get; set; }

        public int EyeDiagramBufferSize { get; set; }

        public double[] rawSignal { get; set; }
        public double[] scaledSignal { get; set; }

        public double[] LockSignal { get; set; }

        public double[] PowerSignal { get; set; }
        public double[] PLL_Error { get; set; }

        public double[] PLL_OutputError { get; set; }
        public double[] QarmFilterOutput { get; set; }
        public double[] QarmMixerOutput { get; set; }

        public double[] IarmMixerOutput { get; set; }
        public double[] IarmFilterOutput { get; set; }
        public double[] MatchFilterOutput { get; set; }

        public double[] DifferentiatorOutput { get; set; }

        public double[] ML_TER_OutputError { get; set; }
        public double[] ML_TER_Error { get; set; }
        

        public double[] EyeDiagram_xPoints { get; set; }
        public double[] EyeDiagram_yPoints { get; set; }
        public double[] xConstellationPoints { get; set; }
        public double[] yConstellationPoints { get; set; }

        public double ADCGain { get; set; }

        public double Vrms_Calculated_LSB { get; set; }
        public double Vrms_Calculated_Volts { get; set; }
        public double Vpkpk_Calculated_LSB { get; set; }
        public double Vpkpk_Calculated_Volts { get; set; }
        public double Vrms_Calculated_dBV { get; set; }

        public double[] ErrorVectorMagnitude_percent { get; set; }


        public double[] AGCGain { get; set; }

        public double[] TotalGain { get; set; }

        public double Vrms_FromTool { get; set; } // the RMS from the reciever's log.

        /// <summary>
        /// Set when the dump holds a "New Packet" line; packet is filled only then and otherwise
        /// stays null.
        /// </summary>
        public bool isNewPacketReceived = false;
        public LanraRex.Receiver.WirelessGaugePacket packet;

        /// <summary>
        /// Set when the dump holds a "FrameDetectionState" line; FrameDetectionState stays empty
        /// otherwise.
        /// </summary>
        public bool isNewFrameState = false;
        public string FrameDetectionState { get; set; }

        public List<RecieverDataGridValue> RecieverDataGridValues;

        public bool isAGCEnabled { get; set; }

        /// <summary>
        /// Raw samples scaled by the per-sample total gain; these replace the fixed-gain volt
        /// figures when AGC is on.
        /// </summary>
        double[] AGC_scaledSignal { get; set; }

        /// <summary>
        /// Pressure span used by ScalePressureReading, 0 to 200 bar.
        /// </summary>
        int PressureSensorMax_bar = 200;
        int PressureSensorMin_bar = 0;

        /// <summary>
        /// Takes the whole dump text; all parsing and scaling happen here, so a malformed dump
        /// fails at construction.
        /// </summary>
        public ReceiverOperatingParameters(string s)
        {

            // Dropping carriage returns keeps each number on its own line; the space left behind
            // is accepted, because UInt32.Parse allows surrounding white space.
            s = s.Replace('\r', ' ');

            FrameDetectionState = "";

            // Each array below starts on the line after the first line containing its label. A
            // missing label yields 60 values of -1, while a run that is too short or not numeric
            // throws out of the constructor.
            string[] packetArray = s.Split('\n');
            rawSignal = SearchParseArrayValues("Input Signal", packetArray, defaultBufferSize);
            LockSignal = SearchParseArrayValues("LockSignal", packetArray, defaultBufferSize);
            PowerSignal = SearchParseArrayValues("PowerSignal", packetArray, defaultBufferSize);
            PLL_Error = SearchParseArrayValues("pllError", packetArray, defaultBufferSize);
            PLL_OutputError = SearchParseArrayValues("pllAdjustment", packetArray, defaultBufferSize);
            QarmFilterOutput = SearchParseArrayValues("QarmFilterOutput", packetArray, defaultBufferSize);
            QarmMixerOutput = SearchParseArrayValues("QarmMixerOutput", packetArray, defaultBufferSize);
            IarmFilterOutput = SearchParseArrayValues("IarmFilterOutput", packetArray, defaultBufferSize);
            IarmMixerOutput = SearchParseArrayValues("IarmMixerOutput", packetArray, defaultBufferSize);
            MatchFilterOutput = SearchParseArrayValues("matchFilterOutput", packetArray, defaultBufferSize);
            DifferentiatorOutput = SearchParseArrayValues("differentiatorOutput", packetArray, defaultBufferSize);
            ML_TER_OutputError = SearchParseArrayValues("ML_TER_OutputError", packetArray, defaultBufferSize);
            ML_TER_Error = SearchParseArrayValues("ML_TER_Error", packetArray, defaultBufferSize);
            AGCGain = SearchParseArrayValues("AGCgain", packetArray, defaultBufferSize);
            // Sized like AGCGain and filled once the ADC gain is known.
            TotalGain = new double[AGCGain.Length];

            // A missing label reads as -1, so AGC is treated as off.
            double value = SearchParseSingleValues("AGCEnabled", packetArray);

            if (value == 1)
            {
                isAGCEnabled = true;
            }
            else
            {
                isAGCEnabled = false;
            }


            for (int i = 0; i < ML_TER_Error.Length; i++)
            {
                ML_TER_Error[i] = ML_TER_Error[i];
                ML_TER_OutputError[i] = ML_TER_OutputError[i];
            }

            // The first line containing "Gain" supplies the fixed ADC gain, which divides every
            // sample; a value of 0 makes the scaled signal infinite or NaN.
            double adcgain = SearchParseSingleValues("Gain", packetArray);
            ADCGain = adcgain;

            // AGC gain arrives in fixed point with 13 fraction bits: raw 8192 becomes 1.0, and
            // with ADC gain 4 the total gain is 4.0.
            for (int i = 0; i < AGCGain.Length; i++)
            {
                AGCGain[i] = AGCGain[i] / Math.Pow(2, 13);
                TotalGain[i] = AGCGain[i] * adcgain;
            }


            // Divides by TotalGain index by index, so the AGC buffer must be at least as long as
            // the input signal, as both are at the 60-sample default.
            AGC_scaledSignal = ScaleSignal(rawSignal, TotalGain);


            // Worked example: a raw 2^31 with gain 1 gives 2^31 × 5 / 2^32 = 2.5.
            scaledSignal = ScaleSignal(rawSignal, adcgain);



            // The LSB figure is the raw RMS divided by 65535, with no gain applied.
            Vrms_Calculated_LSB = rawSignal.RMS() / 65535.0;
            Vrms_Calculated_Volts = scaledSignal.RMS();

            // dBV is 20·log10(Vrms): 0.1 V gives -20 dBV, and an all-zero signal gives negative
            // infinity.
            Vrms_Calculated_dBV = 20 * Math.Log10(Vrms_Calculated_Volts);


            // Peak-to-peak in LSB stays in raw counts, unlike the divided RMS LSB figure above.
            Vpkpk_Calculated_LSB = rawSignal.GetPkPk();
            Vpkpk_Calculated_Volts = scaledSignal.GetPkPk();

            // With AGC on, only the volt and dBV figures are recomputed from the per-sample gain;
            // the LSB figures keep using the raw signal.
            if (isAGCEnabled)
            {
                Vrms_Calculated_Volts = AGC_scaledSignal.RMS();
                Vpkpk_Calculated_Volts = AGC_scaledSignal.GetPkPk();
                Vrms_Calculated_dBV = 20 * Math.Log10(Vrms_Calculated_Volts);
            }



            // The eye diagram holds 120 points, with x being the sample index 0 to 119.
            EyeDiagram_xPoints = GetxAxis_EyeDiagram(120);
            EyeDiagram_yPoints = GetyAxis_Eyediagram(packetArray, 120);

            
            // Length 1 reads only the single line after each label, so these arrays have one
            // element each.
            xConstellationPoints = SearchParseArrayValues("xConstellationPoints", packetArray, 1);
            yConstellationPoints = SearchParseArrayValues("yConstellationPoints", packetArray, 1);


            ErrorVectorMagnitude_percent = SearchParseArrayValues("EVM", packetArray, 1);

            // Must run before the normalising loops below, so the summary gets the final volt
            // figures and the still-raw EVM value.
            CollectDataGridValues();

            // Normalised in place: constellation points are divided by 65535 and EVM becomes a
            // percentage of 32767, so raw 16384 gives about 50 %. The loop runs over the x length,
            // and all three arrays hold one element here.
            for (int i = 0; i < xConstellationPoints.Length; i++)
            {
                xConstellationPoints[i] = xConstellationPoints[i] / 65535.0;
                yConstellationPoints[i] = yConstellationPoints[i] / 65535.0;
               
                ErrorVectorMagnitude_percent[i] = ((ErrorVectorMagnitude_percent[i] / 32767.0)) * 100;

            }


            // Indexed by the MatchFilterOutput length; both buffers hold 60 samples by default.
            for(int i=0; i<MatchFilterOutput.Length; i++)
            {
                MatchFilterOutput[i] = MatchFilterOutput[i] / 65535.0;
                DifferentiatorOutput[i] = DifferentiatorOutput[i] / 65535.0;
            }

            // Power and lock use 16 fraction bits and the Q-arm filter output uses 15, so 32768
            // becomes 0.5 and 1.0 respectively.
            for (int i = 0; i < PowerSignal.Length; i++)
            {
                PowerSignal[i] = PowerSignal[i] / Math.Pow(2, 16);
                LockSignal[i] = LockSignal[i] / Math.Pow(2, 16);
                QarmFilterOutput[i] = QarmFilterOutput[i] / Math.Pow(2, 15);
            }

            // The presence of the label alone decides whether a gauge packet is decoded.
            isNewPacketReceived = SearchMnemonic("New Packet", packetArray);
            if (isNewPacketReceived)
            {
                packet = ParseWirelessGaugePacket(packetArray);
            }

            isNewFrameState = SearchMnemonic("FrameDetectionState", packetArray);
            if(isNewFrameState)
            {
                // Takes the raw text of the line after the label and echoes it to the console.
                FrameDetectionState = SearchParseStringValues("FrameDetectionState", packetArray);
                Console.WriteLine(FrameDetectionState);
            }

            TestRMSCalulation(rawSignal, adcgain);

            // SignalRMS from the dump is treated as a sum of squares and feeds a dBV figure
            // written only to the console.
            double testRMSVal = SearchParseSingleValues("SignalRMS", packetArray);
            TestSqareSumToRMSCalculation(testRMSVal, adcgain);





        }



        /// <summary>
        /// Reads each gauge field by label and converts pressure and temperature from counts to bar
        /// and degrees Celsius.
        /// </summary>
        private Receiver.WirelessGaugePacket ParseWirelessGaugePacket(string[] values)
        {
            Receiver.WirelessGaugePacket outPacket = new Receiver.WirelessGaugePacket();

            outPacket.transmitterID = (int)SearchParseSingleValues("Transmitter ID", values);
            outPacket.pressure = SearchParseSingleValues("Pressure", values);
            double temp = outPacket.pressure;
            outPacket.pressure = ScalePressureReading(temp);
            outPacket.temperature = SearchParseSingleValues("Temperature", values);
            temp = outPacket.temperature;
            outPacket.temperature = ScaleTemperatureReadaing(temp);

            // Matching is by substring, so "CRC" also matches a "CalcCRC" or "CRC Error" line, and
            // whichever of these comes first in the dump is used.
            outPacket.CRC = (int)SearchParseSingleValues("CRC", values);
            outPacket.averagePacketLockSignal = SearchParseSingleValues("Packet Lock Signal", values);
            outPacket.averagePacketSignalPower = SearchParseSingleValues("Packet Signal Power", values);

            outPacket.CalculatedCRC = SearchParseSingleValues("CalcCRC", values);

            // Only a value of exactly 1 flags a CRC error; a missing label reads as -1 and counts
            // as no error.
            double val = SearchParseSingleValues("CRC Error", values);

            if (val == 1)
            {
                outPacket.isCRCError = true;
            }
            else
            {
                outPacket.isCRCError = false;
            }

            // Signal error as a percentage of 32768, so 3277 gives about 10 %.
            outPacket.RMS_SignalError = 100*SearchParseSingleValues("Signal Error", values)/32768.0;


            return outPacket;
        }


        /// <summary>
        /// Builds a fresh list from the figures computed so far, replacing any earlier list.
        /// </summary>
        private void CollectDataGridValues()
        {
            RecieverDataGridValues = new List<RecieverDataGridValue>();

            RecieverDataGridValues.Add(new RecieverDataGridValue() { description = " Vrms [V]", value = Vrms_Calculated_Volts });
            
            RecieverDataGridValues.Add(new RecieverDataGridValue() { description = " Vrms [dBV]", value = Vrms_Calculated_dBV });
            RecieverDataGridValues.Add(new RecieverDataGridValue() { description = " Vpkpk [V]", value = Vpkpk_Calculated_Volts });
            RecieverDataGridValues.Add(new RecieverDataGridValue() { description = " Vrms [lsb]", value = Vrms_Calculated_LSB });
            RecieverDataGridValues.Add(new RecieverDataGridValue() { description = " Gain", value = ADCGain});


            // Divides the EVM value by 32768 and multiplies by 100, so it depends on seeing the
            // value before the constructor rescales it; raw 3277 gives about 10.
            RecieverDataGridValues.Add(new RecieverDataGridValue() { description = " Signal Error [%]", value = (ErrorVectorMagnitude_percent[0]/32768)*100});
        }


        /// <summary>
        /// Counts are multiplied by 16, offset by 24, scaled by 0.05 and shifted by -50: raw 100
        /// gives (1600 - 24) × 0.05 - 50 = 28.8 °C.
        /// </summary>
        private double ScaleTemperatureReadaing(double lsb)
        {

            double temperature_C = 0;

            lsb = lsb * 16;

            temperature_C = (lsb - 24) * .05 - 50;
            return temperature_C;
        }


        /// <summary>
        /// Maps counts linearly onto 0 to 200 bar with 16384 as zero: 16384 gives 0 bar, 32768
        /// gives 100 bar and 49152 gives 200 bar.
        /// </summary>
        private double ScalePressureReading(double lsb)
        {
            double pressure_Bar = 0;
            pressure_Bar = ((lsb - 16384) * (PressureSensorMax_bar - PressureSensorMin_bar)) / 32768.0 + PressureSensorMin_bar;

            return pressure_Bar;
        }






        /// <summary>
        /// Converts each sample to volts as sample × 5 / 2^32 / gain[i]; gain must be at least as
        /// long as x.
        /// </summary>
        private double[] ScaleSignal(double[] x, double[] gain)
        {
            double[] scaledRawSignals = new double[x.Length];

            for (int i = 0; i < x.Length; i++)
            {
                scaledRawSignals[i] = x[i] * ((5.0 / (Math.Pow(2, 32)) / gain[i]));

            }

            return scaledRawSignals;
        }

        /// <summary>
        /// The same conversion with one gain for every sample.
        /// </summary>
        private double[] ScaleSignal(double[] x, double gain)
        {
            double[] scaledRawSignals = new double[x.Length];

            for (int i = 0; i < x.Length; i++)
            {
                scaledRawSignals[i] = x[i] * ((5.0 / (Math.Pow(2, 32)) / gain));

            }

            return scaledRawSignals;
        }



        /// <summary>
        /// True when any line contains the text; the match is a case-sensitive substring test.
        /// </summary>
        private bool SearchMnemonic(string mnemonic, string[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {

                if (values[i].Contains(mnemonic) == true)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Returns the line after the first match; with no match it returns the first line of the
        /// dump, and a match on the last line throws.
        /// </summary>
        private string SearchParseStringValues(string mnemonic, string[] values)
        {

            int index = 0;
            bool isFound = false;

            for (int i = 0; i < values.Length; i++)
            {

                if (values[i].Contains(mnemonic) == true)
                {
                    index = i;
                    isFound = true;
                    break;
                }
            }

            if (isFound)
            {
                index++;
            }

            return values[index];
        }


        /// <summary>
        /// Parses the line after the first match as an unsigned 32-bit number and reinterprets it
        /// as signed, so 4294967295 reads as -1; a missing label also gives -1, and a non-numeric
        /// line throws FormatException.
        /// </summary>
        private double SearchParseSingleValues(string mnemonic, string[] values)
        {

            int index = 0;
            bool isFound = false;
            double readVal = -1;

            for (int i = 0; i < values.Length; i++)
            {

                if (values[i].Contains(mnemonic) == true)
                {
                    index = i;
                    isFound = true;
                    break;
                }
            }

            if (isFound)
            {
                index++;
                readVal = (Int32)UInt32.Parse(values[index]);
            }

            int tempVal = (Int32)readVal;
            return tempVal;
        }




        /// <summary>
        /// Indexes the array to search for the mnemonic.
        /// Returns a double, with each vale being length long.
        /// </summary>
        /// <param name="mnemonic"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        private double[] SearchParseArrayValues(string mnemonic, string[] values, int length = defaultBufferSize)
        {
            // Reads length lines after the first match, each unsigned 32-bit reinterpreted as
            // signed, so 4294967196 becomes -100; with no match it returns length copies of -1.
            int index = 0;
            List<double> readVals = new List<double>();
            bool isFound = false;
                       
       
            for (int i = 0; i < values.Length; i++)
            {

                if (values[i].Contains(mnemonic) == true)
                {
                    index = i;
                    isFound = true;
                    break;
                }
            }

            if(isFound)
            {
                try
                {
                    index++;
                    for (int i = 0; i < length; i++)
                    {
                        UInt32 tempRead = UInt32.Parse(values[index + i]);
                        Int32 temp = (Int32)tempRead;
                        readVals.Add(temp);
                    }
                }
                catch (Exception e)
                {
                    // Passes a short buffer or a non-numeric line up to the constructor.
                    throw e;
                }
            }
            else
            {
                for(int i=0; i< length; i++)
                {
                    readVals.Add(-1);
                }
            }

            return readVals.ToArray();
        }




        /// <summary>
        /// X axis for the eye diagram: 0, 1, up to length - 1.
        /// </summary>
        private double[] GetxAxis_EyeDiagram(int eyediagramLength)
        {
            List<double> xPoints = new List<double>();

            for(int i=0; i<eyediagramLength; i++)
            {
                xPoints.Add(i);
            }

            return xPoints.ToArray();

        }


        /// <summary>
        /// Reads the lines after "EYE_DIAGRAM" and divides each by 65535; a missing label gives -1
        /// values.
        /// </summary>
        private double[] GetyAxis_Eyediagram(string[] values, int eyediagramLength)
        {

            int index = 0;
            List<double> readVals = new List<double>();
            bool isFound = false;


            for (int i = 0; i < values.Length; i++)
            {

                if (values[i].Contains("EYE_DIAGRAM") == true)
                {
                    index = i;
                    isFound = true;
                    break;
                }
            }

            index++;

            if (isFound)
            {


                for (int i = 0; i < eyediagramLength; i++)
                {
                    UInt32 tempRead = UInt32.Parse(values[index + i]);
                    Int32 temp = (Int32)tempRead;
                    readVals.Add(temp / 65535.0);

                }
            }
            else
            {
                for (int i = 0; i < eyediagramLength; i++)
                {
                    readVals.Add(-1);
                }
            }


            // Overwrites the first, the two middle and the last points with NaN; for 120 points
            // these are indices 0, 59, 60 and 119.
            readVals[0] = double.NaN;
            readVals[(eyediagramLength/2)-1] = double.NaN;
            readVals[(eyediagramLength/2)] = double.NaN;
            readVals[eyediagramLength-1] = double.NaN;

            return readVals.ToArray();

        }

        /// <summary>
        /// Treats squareSum as a sum of 60 squared samples: it takes the mean, multiplies by (5 /
        /// 2^16 / gain)^2, then takes the square root and 20·log10 and writes the result to the
        /// console, returning 0.
        /// </summary>
        private double TestSqareSumToRMSCalculation(double squareSum,double gain)
        {
            double rms = 0;

            rms = squareSum / 60.0;

            rms = rms * ((5.0 / (Math.Pow(2, 16)) / gain) * (5.0 / (Math.Pow(2, 16)) / gain));

            rms = Math.Sqrt(rms);

            rms = Math.Log10(rms) * 20;

            Console.WriteLine("vrms_VdB"+rms.ToString());

            return 0;
        }

        /// <summary>
        /// Divides each square by 4294967295 before summing and forces a sum below 1 to 0. The mean
        /// is then scaled, square-rooted and converted to dB as above, and the method returns 1.
        /// </summary>
        private double TestRMSCalulation(double[] rawSigs, double gain)
        {
            double rms = 0;
            int i = 0;
            for(i=0; i < rawSigs.Length; i++)
            {
                rms += ((rawSigs[i] * rawSigs[i])/4.294967295e9);
            }

            if(rms < 1)
            {
                rms = 0;
            }

            rms /= rawSigs.Length;
            rms = rms * ((5.0/(Math.Pow(2,16)) / gain) * (5.0 / (Math.Pow(2, 16)) / gain));

            rms = Math.Sqrt(rms);

            rms = Math.Log10(rms) * 20;

            return 1;
        }


        /// <summary>
        /// The EVM has allocated 16 bits, we take two lower bits from the LSB, the remainder from the MSB. This gives us a range(-32768,32768). This is called Q7.8 in comparison to Q15 
        /// 
        /// </summary>
        /// <param name="qPoints"></param>
        /// <param name="iPoints"></param>
        /// <returns></returns>
        private double[] GetEVMValues(double[] qPoints, double[] iPoints, double[] signalPower)
        {
            double evmAverage = signalPower.RMS();

            Receiver.ErrorVectorMagnitude EVM_Measurement = new Receiver.ErrorVectorMagnitude();

            List<double> temp = new List<double>();
            // Calls GetEVM once per Q/I pair, so iPoints must be at least as long as qPoints.
            for(int i=0; i<qPoints.Length; i++)
            {
                temp.Add(EVM_Measurement.GetEVM(qPoints[i], iPoints[i]));
            }

            return temp.ToArray();
        }



    }
}
