/*
 * Pairs a device word address with the 32-bit value for it.
 */
namespace LanraRex.BootLoader
{
    public class PIC_FlashMemory
    {
        public uint address;
        public uint data;

        public PIC_FlashMemory()
        {

        }
    }
}
