/*
 * Pairs a text label with a numeric reading; lists of these hold the receiver summary values.
 */
namespace LanraRex
{
    public class RecieverDataGridValue
    {
        public string description { get; set; }
        public double value { get; set; }
    }

}
