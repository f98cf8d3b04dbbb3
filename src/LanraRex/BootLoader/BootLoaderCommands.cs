/*
 * Command codes sent as the third byte of each bootloader request; BuildBootloaderMessage sends
 * codes 0–7 with no payload and appends an address for the other commands it handles.
 */
namespace LanraRex.BootLoader
{
    public enum BootLoaderCommands
    {
        readAddress = 32,
        writeTwoInstructions = 48,
        writeMaxInstructions = 49,
        ErasePage = 16,
        startApplication = 64,
        testCMD = 224,
        readPlateform = 0,
        readVersion = 1,
        readRowLength = 2,
        readPageLength = 3,
        readProgramLength = 4,
        readMaxProgramSize = 5,
        readAppStartAddress = 6,
        readBootloaderAddress = 7
    }
}
