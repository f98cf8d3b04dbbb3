/*
 * Estimates how many days a transmitter's battery lasts on a transmission schedule. Each wake-up
 * draws the transmit current for the transmission time; in between the tool draws its sleep
 * current. The schedule's stages run in order, and the stage whose counts are 0xffff, or else the
 * last stage, runs until the battery is empty.
 */
namespace LanraRex.SettingScreen.TransmissionSchedule
{
    public class BatteryEstimator
    {
        double capacity_mAh;
        double transmissionTime_seconds;
        double transmitCurrent_mA;
        double sleepCurrent_mA;

        public BatteryEstimator(double capacity_mAh, double transmissionTime_seconds, double transmitCurrent_mA, double sleepCurrent_mA)
        {
            this.capacity_mAh = capacity_mAh;
            this.transmissionTime_seconds = transmissionTime_seconds;
            this.transmitCurrent_mA = transmitCurrent_mA;
            this.sleepCurrent_mA = sleepCurrent_mA;
        }

        /// <summary>
        /// Uses each entry's period (in 2 s units) and counts; entries with period 0 end the
        /// schedule. A schedule with no stage gives the sleep-only life.
        /// </summary>
        public double GetEstimatedDaysBatteryLife(PressureSchedule[] schedule)
        {
            double charge_mAs = capacity_mAh * 3600;
            double seconds = 0;
            double rate_seconds = 0;
            foreach (PressureSchedule stage in schedule)
            {
                if (stage.period == 0)
                {
                    break;
                }
                rate_seconds = stage.period * 2;
                if (stage.counts == 0xffff)
                {
                    break;
                }
                double stageCharge_mAs = stage.counts * ChargePerWakeUp_mAs(rate_seconds);
                if (stageCharge_mAs >= charge_mAs)
                {
                    break;
                }
                charge_mAs -= stageCharge_mAs;
                seconds += stage.counts * rate_seconds;
            }
            if (rate_seconds == 0)
            {
                seconds += charge_mAs / sleepCurrent_mA;
            }
            else
            {
                seconds += charge_mAs / ChargePerWakeUp_mAs(rate_seconds) * rate_seconds;
            }
            return seconds / 86400.0;
        }

        double ChargePerWakeUp_mAs(double rate_seconds)
        {
            return transmissionTime_seconds * transmitCurrent_mA + (rate_seconds - transmissionTime_seconds) * sleepCurrent_mA;
        }
    }
}
