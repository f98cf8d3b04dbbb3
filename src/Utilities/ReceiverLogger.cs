/*
 * Receiver log kept by SerialComs. SerialComs only creates it; the parsed operating parameters are
 * logged by the receiver screen's CSV writer and the packets by WirelessPacketLogger.
 */
namespace LanraRex.Utilities
{
    public class ReceiverLogger
    {
    }
}
