/*
 * Turns Intel HEX text into a list of device word addresses and 32-bit values. ParseRawHexFile
 * splits the text on ':' and slices each record into fixed fields. ParseMemoryAddress then walks
 * the records in order, tracking the upper address from type 04 records and expanding each data
 * record into four-byte values. Record checksums are kept but not verified.
 */
using System;
using System.Collections.Generic;

namespace LanraRex.BootLoader
{
    public class Intel32HexParcer
    {

        
        public PIC_FlashMemory[] ParseMemoryAddress(IntelHex32Format[] parsedHex)
        {
            //data types for ihex files
            //00 - Data Record
            //01 - End of file
            //02 extended segment Adress.. just ignore
            //04 extended linear address 

            var startAddress_Upper16 = (UInt32)0x00;
            var pic_address = (UInt32)0x00;
            var pic_memory = new List<PIC_FlashMemory>();

            // The upper address set by a 04 record carries over to every later data record until
            // the next 04 appears.
            for (int index = 0; index < parsedHex.Length; index++)
            {
                // Only the final record may be end-of-file; one appearing earlier throws. Record
                // types other than 00, 01 and 04 are skipped.
                if (parsedHex[index].type == "01")
                {
                    //end of file
                    if(index!= parsedHex.Length-1)
                    {
                        throw new Exception("EOF record found before end of the file. Hex file may be corrupted");
                    }
                }
                else if (parsedHex[index].type == "02")
                {
                    //extended segment address... this should be a rare thing
                    //do nothing

                }
                else if (parsedHex[index].type == "04")
                {
                    //the upper 16 bits of a 32 the 32 bit offset. 
                    //it is usually the upper 16 bits

                    var startAddresspart0 = parsedHex[index].data[0];
                    var startAddresspart1 = parsedHex[index].data[1];
                    // Worked example: data bytes 00 01 give (0 + 1*0x100)*0x100 = 0x10000.
                    var upperAddress = (uint)(startAddresspart0 + (startAddresspart1 * 0x100)) * 0x100;
                    
                    startAddress_Upper16 = upperAddress;

                }
                else if (parsedHex[index].type == "00")
                {
                    //read from data
                    for (uint x = 0; x < parsedHex[index].data.Count; x++)
                    {
                        
                        // Byte addresses are halved into device addresses, and each four bytes
                        // advance the address by two. With upper 0 and record address 0x0010,
                        // bytes 0–3 map to 8 and bytes 4–7 map to 10.
                        pic_address = (startAddress_Upper16+ parsedHex[index].startAddress)/2 + (x/2);
                                                                                      
                        // Four bytes combine low byte first, so 12 34 56 00 gives 0x00563412.
                        // Reading x+1 to x+3 requires the record's byte count to be a multiple of
                        // 4; otherwise the list index runs out of range.
                        var pic_data = parsedHex[index].data[(int)(x)] + (parsedHex[index].data[(int)(x + 1)] << 8) +
                            (parsedHex[index].data[(int)(x + 2)] << 16) + (parsedHex[index].data[(int)(x + 3)] << 24);

                        pic_memory.Add(new PIC_FlashMemory { address = pic_address, data = pic_data });
                        //iterative index
                        x = x + 3;
                    }
                }





            }
            Console.WriteLine("Parsing Complete");
            return pic_memory.ToArray();
        }

        public PIC_FlashMemory[] ParseRawHexFile(string rawHexFile)
        {
            var parsedString = rawHexFile.Split(':');
            var parsedHexFile = new List<IntelHex32Format>();
            foreach (var line in parsedString)
            {
                // Skips the empty piece before the first ':'. Trailing line breaks stay in each
                // piece but fall after the fields read, so they are ignored.
                if (line.Length > 0)
                {
                    // Fields sit at fixed offsets after the colon: count at 0–1, address at 2–5,
                    // type at 6–7, then count*2 data characters from index 8, then a two-character
                    // checksum. A count of 4 means 8 data characters and the checksum at index 16.
                    var type = line.Substring(6, 2);
                    var count = Convert.ToUInt16(line.Substring(0, 2), 16);
                    var address = Convert.ToUInt32(line.Substring(2, 4), 16);
                    var srtingLength = count * 2;                                   //since each character is 4 bits a byte is 2 characters             
                    var data = line.Substring(8, srtingLength);                     //data starts at index 8 and terminates in n*2 bytes
                    var checksum = line.Substring(8 + srtingLength, 2);                   //the last two bytes
                    parsedHexFile.Add(new IntelHex32Format(type, data, count, address, checksum));      //instiate
                }

            }

            

            var flashMemory = ParseMemoryAddress(parsedHexFile.ToArray());

            return flashMemory;
        }
    }
}
