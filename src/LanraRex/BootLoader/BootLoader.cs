/*
 * Drives a serial bootloader. EraseProgram sends CLI commands, reads the program length and page
 * size from the device, then erases the program space page by page. WriteProgram then sends a
 * parsed flash image, using 64-instruction blocks where the addresses allow and instruction pairs
 * otherwise. Both methods move to a thread-pool thread and report status text and a progress
 * fraction through the IProgress callbacks. Each method closes the port when its loop ends. The
 * fields programSpace_Length and instructionsPerPage are set by EraseProgram.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using LanraRex.Utilities;

namespace LanraRex.BootLoader
{
    public class BootLoader
    {
        /// <summary>
        /// This is the block size for the multi-instruction write; every block sends exactly this
        /// many data words.
        /// </summary>
        private const int maxNumberInstructions = 64;
        /// <summary>
        /// Entries below this address (0x1800) are never sent as blocks, only as pairs.
        /// </summary>
        private const Int32 minimumStartAddress = 6144;

        public uint programSpace_Length = 0;
        public uint instructionsPerPage = 0;

        /// <summary>
        /// Performs Bootloader Erase operation.
        /// </summary>
        /// <param name="s"></param>
        public  async Task EraseProgram(SerialPort s,IProgress<string> statusUpdate, IProgress<double>progressUpdate)
        {
            await global::Utilities.TaskHelper.SwitchToThreadPool();  // Switch this asynchronous method to a separate thread, so SerialPort Events can be performed.
                       
            SerialCommandLineInterface.TransmitCLICommand("", s);
            Thread.Sleep(100);
            SerialCommandLineInterface._TransmitCLICommand("wirelessgaugestop", s);
            SerialCommandLineInterface._TransmitCLICommand("wirelessgaugestop", s);
            Thread.Sleep(900);
            SerialCommandLineInterface._TransmitCLICommand("reset 10 2 562", s);



            uint currentAddress = 0;
            bool isErasePerformed = false;
            int attemptCount = 0;

            programSpace_Length = BootLoaderSerialCommands.ReadProgramLength(s);
            instructionsPerPage = BootLoaderSerialCommands.ReadPageLength(s);
            // Doubled because flash addresses advance by 2 per instruction, which is why
            // WriteProgram treats any gap over 2 as a break. One page therefore spans twice its
            // instruction count in address units: a page length of 1024 gives an address step of
            // 2048.
            instructionsPerPage *= 2;

            //^^^^^^^^^ ask what the length of the program is,// Ask how many words in a page
            while (currentAddress < programSpace_Length)
            {
                // On failure the same address is tried again. A success resets the counter, so
                // only failures in a row at one address count toward the limit.
                isErasePerformed = BootLoaderSerialCommands.ErasePage(s, currentAddress);

                if (isErasePerformed)
                {
                    currentAddress += instructionsPerPage;  // Increment current Address by One page
                    attemptCount = 0;
                    statusUpdate.Report("Erasing Page at Address: " + currentAddress.ToString("X6") + "\r\n");
                }
                else 
                {
                    statusUpdate.Report("Error Erasing Page at Address: " + currentAddress.ToString("X6") + "\r\n");
                    // The post-increment compares the old count, so the exception is thrown on the
                    // 22nd failure in a row at one address.
                    if (attemptCount++ > 20)
                    {
                        throw new Exception("Erase Program Space Failed: Too Many Attempts at Address " + currentAddress.ToString("X6") + "\r\n");
                    }
                }
                // The fraction uses the next address to erase, so it can go slightly above 1 on
                // the last page. For example, a length of 5000 with a step of 2048 reports
                // 6144/5000.
                progressUpdate.Report((double)currentAddress / programSpace_Length);
            }
            s.Close();
         }

        /// <summary>
        /// Contains the logic of the bootloader operation
        /// </summary>
        /// <param name="s"></param>
        /// <param name="memory"></param>
        /// <param name="statusUpdate"></param>
        /// <param name="progressUpdate"></param>
        public async Task WriteProgram(SerialPort s, PIC_FlashMemory[] memory, IProgress<string> statusUpdate, IProgress<double> progressUpdate)
        {

            await global::Utilities.TaskHelper.SwitchToThreadPool();  // Switch this asynchronous method to a separate thread, so SerialPort Events can be performed.

            Stopwatch timer = new Stopwatch();
            int instructionTransmitAttempts = 0;
            uint previousAddress = 0;

            bool isAddressesContinuous = false;
            uint address = 0;

            timer.Start();


            // The pair path treats a missing next entry as not adjacent, so the last entry is written too.
            for (int index = 0; index < memory.Length; index++)
            {
                // A block is used only when the address is at or above minimumStartAddress and
                // each of the next 64 entries is within 2 address units of the one after it.
                isAddressesContinuous = this.isMemorySpaceContinous(memory, index, maxNumberInstructions);
                address = memory[index].address;
                if (memory[index].address >= minimumStartAddress && isAddressesContinuous)
                {

                    uint[] instructions = this.GetInstructions(memory, index, maxNumberInstructions);

                    Console.WriteLine(address.ToString("X6"));
                    byte[] reply = BootLoaderSerialCommands.TransmitBootLoaderCommand(s, BootLoaderCommands.writeMaxInstructions, address, instructions);
                    if (reply != null && reply.Length == 1 && reply[0] == BootLoaderSerialCommands.ACK)
                    {
                        // Together with the loop's own increment, this moves 64 entries forward,
                        // past the whole block.
                        index += maxNumberInstructions - 1; // Done
                        instructionTransmitAttempts = 0;
                    }
                    else
                    {
                        // This cancels the loop increment, so the same index is tried again. Both
                        // paths share one retry counter, and any acknowledged write resets it. On
                        // this path the 258th failure in a row throws; on the pair path it is the
                        // 22nd. The caller closes the port and reports the error.
                        index -= 1; // Retry
                        statusUpdate.Report("Retransmit Instructions at Address: " + address.ToString("X6"));
                        if (instructionTransmitAttempts++ > 256)
                        {
                            statusUpdate.Report("Retransmit Attempts threshold exceeded. Stopping Bootloader Operations");
                            throw new Exception("Write Program Failed: Too Many Attempts at Address " + address.ToString("X6") + "\r\n");
                        }
                    }
                }
                else
                {
                    address = memory[index].address;
                    // Two words are always sent. If the next entry is more than 2 address units
                    // away it is not adjacent, so the second word is replaced by 0xFFFFFFFF and
                    // only this entry counts as written.
                    bool isSingleInstruction = index + 1 >= memory.Length || (memory[index + 1].address - memory[index].address) > 2;
                    uint[] instructions = new uint[2] { memory[index].data, isSingleInstruction ? 0xFFFFFFFF : memory[index + 1].data };

                    if (isSingleInstruction)
                    {
                        instructions[1] = (0xFFFFFFFF);
                    }
                    Console.WriteLine(address.ToString("X6")+" "+instructions[0].ToString("X6")+" "+instructions[1].ToString("X6"));

                   byte[] reply =  BootLoaderSerialCommands.TransmitBootLoaderCommand(s, BootLoaderCommands.writeTwoInstructions, address, instructions);
                   if (reply != null && reply.Length == 1 && reply[0] == BootLoaderSerialCommands.ACK)
                    {
                        // After an acknowledged write, an adjacent pair moves 2 entries forward
                        // (counting the loop increment) and a lone entry moves 1.
                        if (isSingleInstruction)
                        {
                            index += 0;//If single instruction move on only by 1
                        }
                        else
                            index += 1; // Done
                        instructionTransmitAttempts = 0;
                    }
                    else
                    {

                        index -= 1; // Retry
                        statusUpdate.Report("Retransmit Instructions at Address: " + address.ToString("X6"));
                        if (instructionTransmitAttempts++ > 20)
                        {
                            statusUpdate.Report("Retransmit Attempts threshold exceeded. Stopping Bootloader Operations");
                            throw new Exception("Write Program Failed: Too Many Attempts at Address " + address.ToString("X6") + "\r\n");
                        }
                    }

                }

                // After a retry the index was decremented, so this value can briefly drop below
                // the last one reported.
                progressUpdate.Report((double)index / memory.Length); // Update Progress.

                // The index can be -1 after a failed write at position 0, so the bound check must
                // come first. A status line is sent only when the address has moved more than
                // 0x1000 past the last address reported.
                if (index >= 0 && (memory[index].address - previousAddress) > 0x1000)
                {
                    previousAddress = memory[index].address;
                    statusUpdate.Report("Bootloading Address: " + previousAddress.ToString("X6"));
                }
            }
            s.Close();
            progressUpdate.Report(1);
            timer.Stop();
            // Integer division cuts the time to whole seconds, so 1999 ms shows as 1.
            statusUpdate.Report("Bootloader Operation Complete. \r\nElapsed Time [s] = " + (timer.ElapsedMilliseconds / 1000));

        }



        /// <summary>
        /// Copies the data words of instructionCount entries in a row, starting at indexOffset. The
        /// caller relies on isMemorySpaceContinous to keep that range inside the array.
        /// </summary>
        private uint[] GetInstructions(PIC_FlashMemory[] memory, int indexOffset, int instructionCount)
        {
            uint[] instructions = new uint[instructionCount];

            for (int i = 0; i < instructionCount; i++)
            {
                instructions[i] = memory[indexOffset + i].data;
            }
            return instructions;
        }

        /// <summary>
        /// Returns false when fewer than maxInstructions + 1 entries remain from currentIndex.
        /// Otherwise it returns true only if each of the maxInstructions steps is at most 2 address
        /// units. Example with 64: index 10 in a 70-entry array fails the bound check (74 &gt; 69).
        /// In a 100-entry array, entries 10 to 74 are compared.
        /// </summary>
        private bool isMemorySpaceContinous(PIC_FlashMemory[] memory, int currentIndex,int maxInstructions)
        {
            bool _isMemorySpaceContinous = true;
            int memorylength = memory.Length;

            if (currentIndex + maxInstructions > memorylength-1)
            {
                return false;
            }
            else
            {
                for (int i = currentIndex; i < currentIndex+maxInstructions; i++)
                {
                    if ((memory[i + 1].address - memory[i].address) > 2)
                    {
                        _isMemorySpaceContinous = false;
                    }
                }
                return _isMemorySpaceContinous;
            }
        }

    }
}
