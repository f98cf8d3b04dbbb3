/*
 * Tags a wireless gauge value as either pressure or temperature.
 */
namespace LanraRex.Receiver
{
    public enum WirelessGaugeDataTypes
    {
        pressure = 0,
        temperature = 1

    }
}
