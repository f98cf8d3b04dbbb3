/*
 * The transmission schedule as the settings screen shows it: up to four stages, each a rate text
 * such as "every 10 Minutes" and, for all but the last, a duration in hours. It lives beside the
 * view contract that passes it.
 */
namespace LanraRex.SettingScreen
{
    public class TransmissionScheduleGUIData
    {
        public string rate1 = "";
        public string rate2 = "";
        public string rate3 = "";
        public string rate4 = "";
        public string rate1DurationHours = "";
        public string rate2DurationHours = "";
        public string rate3DurationHours = "";
        public bool rate2Enabled;
        public bool rate3Enabled;
        public bool rate4Enabled;
    }
}
