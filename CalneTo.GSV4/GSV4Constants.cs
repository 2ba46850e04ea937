/*
 * Holds shared numeric constants for GSV4 raw readings: raw value ranges, voltages and
 * acceleration reference counts. It also has an enum that names the two acceleration sensors'
 * slots in GSV4MeasResult.RawValues.
 */
namespace CalneTo.GSV4
{
    public class GSV4Constants
    {
        public const int INCLINATION_CHANNEL_A_RAW_VALUE_INDEX = 0;
        public const int INCLINATION_CHANNEL_B_RAW_VALUE_INDEX = 1;

        public const int MIN_VALUE_BEI_5V_MESSBEREICH = 32768;
        public const int MAX_VALUE_BEI_5V_MESSBEREICH = 65535;
        public const double MAX_VOLTAGE_BEI_5V_MESSBEREICH = 5.25;

        public const double VOLTAGE_AT_ZERO_G = 1.65;

        public const int ACCELERATION_VALUE_0_G = 43066;
        public const int ACCELERATION_VALUE_1_G = 48059;
    }

    /// <summary>
    /// Indexes of the acceleration sensors in GSV4MeasResult.RawValues.
    /// </summary>
    public enum RawDataIndexes
    {
        /// <summary>
        /// Both enum values come from GSV4MeasResult's channel index constants, so changing those
        /// constants also changes these members.
        /// </summary>
        eHorizontalSensor = GSV4MeasResult.HORIZONTAL_ACCELERATION_CHANNEL_INDEX,
        eVerticalSensor = GSV4MeasResult.VERTICAL_ACCELERATION_CHANNEL_INDEX
    }
}
