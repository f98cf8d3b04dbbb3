/*
 * Builds, sends and decodes framed bootloader commands over a serial port. A request is a
 * three-byte header (two zero bytes, then the command code), plus optional address and instruction
 * bytes. Format_PPP_Message appends a two-byte checksum, escapes reserved bytes and wraps the
 * result in start and end markers. TransmitBootLoaderCommand drives the round trip: it configures
 * the port, builds the frame, opens the port if needed, clears stale input, writes the frame, then
 * reads one reply up to the end marker and un-escapes it. The public helpers sit on top and either
 * check for a single ACK byte or pull a little-endian number out of the reply.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace LanraRex.BootLoader
{
    public static class BootLoaderSerialCommands
    {
        /// <summary>
        /// These are the frame delimiters and the escape byte. Any of the three marker values
        /// inside the payload is sent as the escape byte followed by that value XOR
        /// escapeCharacterXOR.
        /// </summary>
        public static byte startOfFrame = 247;
        static byte endOfFrame = 13;
        static byte escapeCharacter = 246;
        static byte escapeCharacterXOR = 32;

        /// <summary>
        /// ACK is the single-byte reply that the write and erase helpers compare against to decide
        /// success.
        /// </summary>
        public static byte ACK = 6;
        public static byte NAK = 21;

        /// <summary>
        /// Sends writeTwoInstructions with the given address and instruction words. It returns true
        /// only when the un-escaped reply is exactly one ACK byte, so a timeout (null reply), a
        /// longer reply or a NAK all give false.
        /// </summary>
        public static bool WriteTwoInstructions(SerialPort s, UInt32 address, UInt32[] instructions)
        {
            bool _success = false;
            var responce = TransmitBootLoaderCommand(s, BootLoaderCommands.writeTwoInstructions, address, instructions);
            if ((responce != null) && (responce.Length == 1) && (responce[0] == ACK))
            {
                _success = true;
            }
            return _success;
        }

        /// <summary>
        /// Erases at the given address. Success requires a reply that is exactly one ACK byte, so a
        /// timeout returns false rather than throwing.
        /// </summary>
        public static bool ErasePage(SerialPort s, UInt32 address)
        {
            bool _success = false;
            var responce = TransmitBootLoaderCommand(s, BootLoaderCommands.ErasePage, address);
            if ((responce != null) && (responce.Length == 1) && (responce[0] == ACK))
            {
                _success = true;
            }
            return _success;
        }

        /// <summary>
        /// Unlike the ACK-checking helpers, these numeric queries throw when the reply is missing
        /// or has the wrong length (see the Parse_ methods).
        /// </summary>
        public static UInt16 ReadPageLength(SerialPort s)
        {
            var responce = TransmitBootLoaderCommand(s, BootLoaderCommands.readPageLength);
            return Parse_16BitArrayResponce(responce);
        }

        public static UInt32 ReadProgramLength(SerialPort s)
        {
            var responce = TransmitBootLoaderCommand(s, BootLoaderCommands.readProgramLength);
            return Parse_32BitArrayResponce(responce);
        }

        public static UInt16 ReadRowLength(SerialPort s)
        {
            var responce = TransmitBootLoaderCommand(s, BootLoaderCommands.readRowLength);
            return Parse_16BitArrayResponce(responce);
        }

        public static UInt16 ReadBootLoaderAddress(SerialPort s)
        {
            var responce = TransmitBootLoaderCommand(s, BootLoaderCommands.readBootloaderAddress);
            return Parse_16BitArrayResponce(responce);
        }

        public static UInt16 ReadBootApplicationStartAddress(SerialPort s)
        {
            var responce = TransmitBootLoaderCommand(s, BootLoaderCommands.readAppStartAddress);
            return Parse_16BitArrayResponce(responce);
        }

        /// <summary>
        /// Sets Latin-1 (code page 28591), which maps bytes 0–255 to characters 0–255 one-to-one,
        /// so the string read by GetSerialResponce can be turned back into raw bytes. Also sets two
        /// stop bits. Baud rate and other settings are left as the caller set them, and the same
        /// instance is returned.
        /// </summary>
        public static SerialPort ConfigureSerialPort(SerialPort s)
        {
            s.Encoding = Encoding.GetEncoding(28591);
            s.StopBits = StopBits.Two;
            return s;
        }

        /// <summary>
        /// Function used to transmit a command to the bootloader and receiver a responce
        /// </summary>
        /// <param name="s"></param>
        /// <param name="cmd"></param>
        /// <param name="address"></param>
        /// <param name="instructions"></param>
        /// <returns></returns>
        public static byte[] TransmitBootLoaderCommand(SerialPort s, BootLoaderCommands cmd, UInt32 address = 0x00, UInt32[] instructions = null)
        {
            // This is applied on every call so the byte-preserving encoding is in place before
            // anything is read.
            s = ConfigureSerialPort(s);
            //build the bootloader messages
            byte[] message = BuildBootloaderMessage(cmd, address, instructions);

            //Open the serial port
            if (!s.IsOpen) { s.Open(); }
            // Drops bytes left over from earlier traffic so that GetSerialResponce reads only the
            // reply to this command.
            s.DiscardInBuffer();

            //transmit the message to the Bootloader
            TransmitBootloaderMessage(s, message);

            //get the message responce
            var responce = GetSerialResponce(s);


            // The port is left open after the exchange, so later commands reuse it without
            // reopening.
            return responce;
        }


        /// <summary>
        /// Expects a 7-byte un-escaped reply: three header bytes, then the value low byte first at
        /// indices 3 and 4, then two trailing bytes, which matches the header and checksum sizes
        /// that requests use. For example, bytes 0x40 and 0x00 at indices 3 and 4 give 64. A null
        /// reply (timeout) or any other length throws.
        /// </summary>
        public static UInt16 Parse_16BitArrayResponce(byte[] responce)
        {
            UInt16 parsedArray = 0;
            if (responce != null)
            {
                //pic 16 devices are little-endian
                if (responce.Length == 7)
                {
                    parsedArray = (UInt16)(responce[3] + (responce[4] << 8));
                }
                else
                {
                    throw new Exception("Bootloader Responce Error: Responce Length Incorrect: Length = " + responce.Length.ToString());
                }
            }
            else
            {
                throw new Exception("Bootloader Responce Error: Null Responce");
            }
            return parsedArray;
        }

        /// <summary>
        /// Same layout as the 16-bit parser but with a four-byte value at indices 3–6, so the reply
        /// must be 9 bytes. For example, 0x00, 0x10, 0x00, 0x00 gives 0x1000 (4096). Throws on null
        /// or any other length.
        /// </summary>
        public static UInt32 Parse_32BitArrayResponce(byte[] responce)
        {
            UInt32 parsedArray = 0;
            if (responce != null)
            {
                //pic 16 devices are little-endian
                if (responce.Length == 9)
                {
                    parsedArray = (UInt32)(responce[3] + (responce[4] << 8) + (responce[5] << 16) + (responce[6] << 24));
                }
                else
                {
                    throw new Exception("Bootloader Responce Error: Responce Length Incorrect: Length = " + responce.Length.ToString());
                }
            }
            else
            {
                throw new Exception("Bootloader Responce Error: Null Responce");
            }
            return parsedArray;
        }


        /// <summary>
        /// Every frame starts with bytes 0, 0 and the command code. Commands that carry an address
        /// append it as 32 bits through BitConverter, so on a little-endian host 0x800 becomes 00
        /// 08 00 00 and the ErasePage payload is 0,0,16,0,8,0,0. A command with no case here, such
        /// as startApplication, leaves the result null.
        /// </summary>
        public static byte[] BuildBootloaderMessage(BootLoaderCommands cmd, UInt32 address = 0x00, uint[] instructions = null)
        {

            List<byte> message = new List<byte>();
            //add event code
            byte[] byteMessage = null;


            //byte-1 eventcode
            //byte-2 
            //byte-3 command
            //....n
            //byte-n crc

            byte cmd_byte = (byte)cmd;
            message.Add(0x00); //eventcode
            message.Add(0x00); //byte-2 
            message.Add(cmd_byte);//byte-3 command 

            switch (cmd)
            {
                //Device Information
                case BootLoaderCommands.readPlateform:
                    //no more messages
                    byteMessage = Format_PPP_Message(message.ToArray());
                    break;
                case BootLoaderCommands.readVersion:
                    //no more messages
                    byteMessage = Format_PPP_Message(message.ToArray());
                    break;
                case BootLoaderCommands.readRowLength:
                    //no more messages
                    byteMessage = Format_PPP_Message(message.ToArray());
                    break;
                case BootLoaderCommands.readPageLength:
                    //no more messages
                    byteMessage = Format_PPP_Message(message.ToArray());
                    break;
                case BootLoaderCommands.readProgramLength:
                    //no more messages
                    byteMessage = Format_PPP_Message(message.ToArray());
                    break;
                case BootLoaderCommands.readMaxProgramSize:
                    //no more messages
                    byteMessage = Format_PPP_Message(message.ToArray());
                    break;
                case BootLoaderCommands.readAppStartAddress:
                    //no more messages
                    byteMessage = Format_PPP_Message(message.ToArray());
                    break;
                case BootLoaderCommands.readBootloaderAddress:
                    //no more messages
                    byteMessage = Format_PPP_Message(message.ToArray());
                    break;

                case BootLoaderCommands.ErasePage:
                    //add 4 address bytes to array
                    message.AddRange(BitConverter.GetBytes(address));
                    //no more messages
                    byteMessage = Format_PPP_Message(message.ToArray());
                    break;

                case BootLoaderCommands.readAddress:
                    //add 4 address bytes to array
                    message.AddRange(BitConverter.GetBytes(address));
                    //no more messages
                    byteMessage = Format_PPP_Message(message.ToArray());
                    break;
                // Instruction words are copied raw with Buffer.BlockCopy, four bytes each in host
                // byte order, so instructions must not be null. Both write commands build
                // identical frames from however many words the caller passes.
                case BootLoaderCommands.writeTwoInstructions:
                    message.AddRange(BitConverter.GetBytes(address));//add 4 address bytes to array

                    byte[] instructionBytes = new byte[instructions.Length * 4];
                    Buffer.BlockCopy(instructions, 0, instructionBytes, 0, instructionBytes.Length);

                    message.AddRange(instructionBytes);
                    byteMessage = Format_PPP_Message(message.ToArray());
                    break;
                case BootLoaderCommands.writeMaxInstructions:
                    message.AddRange(BitConverter.GetBytes(address));//add 4 address bytes to array

                    byte[] data = new byte[instructions.Length * 4];
                    Buffer.BlockCopy(instructions, 0, data, 0, data.Length);

                    message.AddRange(data);
                    byteMessage = Format_PPP_Message(message.ToArray());
                    break;
                case BootLoaderCommands.testCMD:
                    message.AddRange(BitConverter.GetBytes(address));
                    byteMessage = Format_PPP_Message(message.ToArray());
                    break;
            }


            return byteMessage;
        }

        /// <summary>
        /// Reads one frame by treating the end marker as the line terminator: ReadLine returns
        /// everything before it and consumes it. A read timeout (2800 ms) or any other read
        /// exception yields null. The characters are cast back to bytes, which is lossless under
        /// Latin-1; the start marker is dropped and escapes are undone. The checksum bytes stay at
        /// the end and are not verified.
        /// </summary>
        public static byte[] GetSerialResponce(SerialPort s)
        {

            s.ReadTimeout = 2800;
            string responce = "";

            // NewLine must be the single character 13 in the same encoding so that ReadLine stops
            // exactly at the end marker. An escaped 13 arrives as 246, 45 and does not end the
            // read.
            s.NewLine = Encoding.GetEncoding(28591).GetString(new byte[] { endOfFrame });

            //open serial port if its not already open
            if (!s.IsOpen) { s.Open(); }

            try
            {
                responce = s.ReadLine();
            }
            catch (Exception)
            {
                return null;
            }

            //convert remaining bytes to byte array
            var character_array = responce.ToCharArray();
            var parsed_data = character_array.Select(c => (byte)c).ToArray();
            var removedEscapeCharacters = FindandRemoveEscapeCharacters(parsed_data);

            return removedEscapeCharacters;
        }


        /// <summary>
        /// Flushes input again, then writes the frame with one Write call per byte.
        /// </summary>
        private static void TransmitBootloaderMessage(SerialPort s, byte[] message)
        {
            if (!s.IsOpen) { s.Open(); }
            s.DiscardInBuffer();

            for (int i = 0; i < message.Length; i++)
            {
                s.Write(message, i, 1);
            }

        }

        /// <summary>
        /// The checksum is computed over the unescaped payload and appended before escaping, so
        /// escaping also covers checksum bytes that collide with a marker. Worked example for
        /// readPageLength: payload 0,0,3 gives checksum 0x0303, appended as 3,3; no byte needs
        /// escaping, so the frame is 247,0,0,3,3,3,13. A byte 13 would go out as 246,45, a 247 as
        /// 246,215 and a 246 as 246,214.
        /// </summary>
        private static byte[] Format_PPP_Message(byte[] message)
        {
            List<byte> byteMessage = new List<byte>();
            List<byte> data = new List<byte>(message); //event.parametes

            //build message CRC
            ushort crc16 = CalculateFletchers16(message);
            data.AddRange(BitConverter.GetBytes(crc16));


            foreach (var b in data)
            {
                if ((b == escapeCharacter) || (b == startOfFrame) || (b == endOfFrame))
                {
                    byteMessage.Add(escapeCharacter);
                    byteMessage.Add((byte)(b ^ escapeCharacterXOR));
                }
                else
                {
                    byteMessage.Add(b);
                }
            }

            //append the start of frame
            var PPPMessage = new List<byte>();
            PPPMessage.Add(startOfFrame);
            PPPMessage.AddRange(byteMessage.ToArray());
            PPPMessage.Add(endOfFrame);

            return PPPMessage.ToArray();
        }

        /// <summary>
        /// Keeps two running sums, each masked to 8 bits so they wrap at 256: sum1 adds each byte
        /// and sum2 adds each new sum1. The result puts sum2 in the high byte and sum1 in the low
        /// byte. For 0,0,16,0,8,0,0 the sums end at 24 and 104, giving 0x6818.
        /// </summary>
        private static ushort CalculateFletchers16(byte[] data)
        {
            ushort sum1 = 0, sum2 = 0;
            ushort sum = 0;
            for (int x = 0; x < data.Length; x++)
            {
                //8-bit
                sum1 = (ushort)(sum1 + data[x] & 0xFF);
                sum2 = (ushort)(sum1 + sum2 & 0xFF);   //8-bit
            }

            sum = (ushort)((sum2 << 8) | sum1);
            return sum;
        }

        /// <summary>
        /// A single pass with one flag. An escape byte is dropped and sets the flag, and the next
        /// byte is XORed with 32 and kept. An unescaped start marker is dropped, and everything
        /// else is kept. So 247,0,246,45 becomes 0,13. An escape byte at the very end is dropped
        /// because nothing follows it.
        /// </summary>
        private static byte[] FindandRemoveEscapeCharacters(byte[] message)
        {
            List<byte> temp_message = new List<byte>();
            bool escapedCharacter = false;
            foreach (byte b in message)
            {
                if (!escapedCharacter)
                {
                    if (b == escapeCharacter)
                    {
                        escapedCharacter = true;
                    }
                    else if (b == startOfFrame)
                    {
                        escapedCharacter = false;
                    }
                    else
                    {
                        temp_message.Add(b);
                    }
                }
                else
                {
                    var ba = (byte)(b ^ escapeCharacterXOR);
                    temp_message.Add(ba);
                    escapedCharacter = false;
                }
            }

            return temp_message.ToArray();
        }


    }
}
