/*
 * Holds one parsed Intel HEX record: its type code, load address, byte count, checksum text, and
 * data bytes stored both as numbers and as two-character hex strings.
 */
using System;
using System.Collections.Generic;

namespace LanraRex.BootLoader
{
    public class IntelHex32Format
    {
        public int dataByteCount;
        public UInt32 startAddress;
        public string type;
        public List<uint> data;
        public List<string> rawData_Bytes; //data bytes represented in character form
        public string checkSum;


        public IntelHex32Format()
        {

        }
        public IntelHex32Format(string _type, string rawData, int count, UInt32 startAddress,string checksum)
        {
            //data types for ihex files
            //00 - Data Record
            //01 - End of file
            //02 extended segment Adress.. just ignore
            //04 extended linear address 

            this.type = _type;
            rawData_Bytes = new List<string>();
            dataByteCount = count;
            this.startAddress = startAddress;
            data = new List<uint>();
            checkSum = checksum;
            //each character is 4 bits. 2 characters = 1 byte
            //slice string into words
            for (int index = (count * 2) - 1,i=0; i < index; i++)
            {
                // The loop steps two characters per byte, since i advances both in the header and
                // at the end of the body. The bound count*2-1 stops after count bytes: for count
                // 4, pairs are read at 0, 2, 4 and 6. Each pair becomes a value from 0 to 255.
                uint word = Convert.ToUInt16(rawData.Substring(i, 2),16);
                this.data.Add(word);

                var rawDataWord = rawData.Substring(i, 2);
                this.rawData_Bytes.Add(rawDataWord);
                i++;
            }
        }

    }
}
