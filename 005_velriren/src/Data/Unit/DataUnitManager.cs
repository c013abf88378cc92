/*
 * Maps integer unit ids to DataUnit objects, creating each one on first request and caching it in
 * an array indexed by id. Ids are grouped by category, and each category constant falls through to
 * the category's base unit, a SimpleUnit with factor 1 and offset 0. Other units in a category are
 * scaled from that base through SimpleUnit's value*a + b, or are DegreeUnit or FlagsByteUnit
 * objects with their own conversions. SetUnit can replace any cached entry.
 */
using System;

namespace VelriRen.Data.Unit
{
    public class DataUnitManager : IDataUnitRegistry
    {
        /// <summary>
        /// One more than the highest id, 37, so every id from 1 to 37 has an array slot; slot 0
        /// stays unused.
        /// </summary>
        public static readonly int UNIT_SIZE = 38;
        public const int UNIT_CAT_LENGTH = 1;
        public const int UNIT_LENGTH_METER = 2;
        public const int UNIT_LENGTH_KM = 3;
        public const int UNIT_LENGTH_MILE = 4;
        public const int UNIT_LENGTH_NAUT = 5;
        public const int UNIT_LENGTH_FOOT = 6;
        public const int UNIT_LENGTH_INCH = 7;
        public const int UNIT_LENGTH_MM = 8;

        public const int UNIT_CAT_SPEED = 9;
        public const int UNIT_SPEED_MS = 10;
        public const int UNIT_SPEED_KMH = 11;
        public const int UNIT_SPEED_MPH = 12;
        public const int UNIT_SPEED_KNOT = 13;

        public const int UNIT_CAT_TIME = 14;
        public const int UNIT_TIME_SEC = 15;
        public const int UNIT_TIME_MSEC = 16;
        public const int UNIT_TIME_MIN = 17;
        public const int UNIT_TIME_HOUR = 18;
        public const int UNIT_TIME_DAY = 19;
        public const int UNIT_TIME_MONTH = 20;
        public const int UNIT_TIME_YEAR = 21;

        public const int UNIT_CAT_ANGLE = 22;
        public const int UNIT_ANGLE_DEGREE = 23;
        public const int UNIT_ANGLE_RADIAN = 24;
        public const int UNIT_ANGLE_DEGREEMS = 25;
        public const int UNIT_ANGLE_LATMS = 26;
        public const int UNIT_ANGLE_LONMS = 27;


        public const int UNIT_CAT_FRACTION = 28;
        public const int UNIT_FRACTION_DECIMAL = 29;
        public const int UNIT_FRACTION_PERCENT = 30;

        public const int UNIT_CAT_TEMP = 31;
        public const int UNIT_TEMP_CELCIUS = 32;
        public const int UNIT_TEMP_KELVIN = 33;
        public const int UNIT_TEMP_FAHRENHEIT = 34;

        public const int UNIT_CAT_STATUS = 35;
        public const int UNIT_STATUS_SERVICECAT = 36;
        public const int UNIT_STATUS_BYTEFLAGS = 37;

        /// <summary>
        /// A shared registry; units installed through SetUnit on it are seen by every user of
        /// Instance.
        /// </summary>
        public static IDataUnitRegistry Instance = new DataUnitManager();
        DataUnit[] units;

        public DataUnitManager()
        {
            this.units = new DataUnit[UNIT_SIZE];
        }

        /// <summary>
        /// Ids 0 and 38 or more give null. An id that the factory does not handle also gives null,
        /// and it is not cached, so the factory runs again on the next request.
        /// </summary>
        public DataUnit GetDataUnit(int unit)
        {
            if (unit < 1 || unit >= UNIT_SIZE)
                return null;
            if(units[unit] == null)
                units[unit] = UnitFactory(unit);
            return units[unit];
        }

        /// <summary>
        /// Ids out of range are ignored silently rather than rejected.
        /// </summary>
        public void SetUnit(int unit, DataUnit unitObj)
        {
            if(unit > 0 && unit < UNIT_SIZE)
                units[unit] = unitObj;
        }

        /// <summary>
        /// The first argument is always the requested id, so a category id yields a unit that
        /// reports that category id, not the base unit's id.
        /// </summary>
        private DataUnit UnitFactory(int unit)
        {
            DataUnit result = null;
            switch(unit)
            {
                case UNIT_CAT_LENGTH:
                case UNIT_LENGTH_METER:
                    result = new SimpleUnit(unit, UNIT_CAT_LENGTH, LibStrings.unit_length_meter, 1, 0);
                    break;
                case UNIT_LENGTH_KM:
                    // ConvertFromBase gives meters times factor, so 1500 m becomes 1500 × 0.001 =
                    // 1.5 km.
                    result = new SimpleUnit(unit, UNIT_CAT_LENGTH, LibStrings.unit_length_kmeter, 0.001, 0); 
                    break;
                case UNIT_LENGTH_MILE:
                    result = new SimpleUnit(unit, UNIT_CAT_LENGTH, LibStrings.unit_length_mile, 0.0006213712, 0);
                    break;
                case UNIT_LENGTH_NAUT:
                    result = new SimpleUnit(unit, UNIT_CAT_LENGTH, LibStrings.unit_length_naut, 0.0005399568, 0);
                    break;
                case UNIT_LENGTH_FOOT:
                    result = new SimpleUnit(unit, UNIT_CAT_LENGTH, LibStrings.unit_length_foot, 3.280839895, 0);
                    break;
                case UNIT_LENGTH_INCH:
                    result = new SimpleUnit(unit, UNIT_CAT_LENGTH, LibStrings.unit_length_inch, 39.37007874, 0);
                    break;
                case UNIT_LENGTH_MM:
                    result = new SimpleUnit(unit, UNIT_CAT_LENGTH, LibStrings.unit_length_mmeter, 1000, 0);
                    break;

                case UNIT_CAT_SPEED:
                case UNIT_SPEED_MS:
                    result = new SimpleUnit(unit, UNIT_CAT_SPEED, LibStrings.unit_speed_ms, 1, 0);
                    break;
                case UNIT_SPEED_KMH:
                    result = new SimpleUnit(unit, UNIT_CAT_SPEED, LibStrings.unit_speed_kmh, 3.6, 0);
                    break;
                case UNIT_SPEED_MPH:
                    result = new SimpleUnit(unit, UNIT_CAT_SPEED, LibStrings.unit_speed_mph, 2.236936, 0);
                    break;
                case UNIT_SPEED_KNOT:
                    result = new SimpleUnit(unit, UNIT_CAT_SPEED, LibStrings.unit_speed_knot, 1.943844, 0);
                    break;

                case UNIT_CAT_TIME:
                case UNIT_TIME_SEC:
                    result = new SimpleUnit(unit, UNIT_CAT_TIME, LibStrings.unit_time_sec, 1, 0);
                    break;
                case UNIT_TIME_MSEC:
                    result = new SimpleUnit(unit, UNIT_CAT_TIME, LibStrings.unit_time_msec, 1000, 0);
                    break;
                case UNIT_TIME_MIN:
                    // Seconds are the base, so 120 s times 1/60 gives 2 minutes.
                    result = new SimpleUnit(unit, UNIT_CAT_TIME, LibStrings.unit_time_min, 1/60.0, 0);
                    break;
                case UNIT_TIME_HOUR:
                    result = new SimpleUnit(unit, UNIT_CAT_TIME, LibStrings.unit_time_hour, 1/3600.0, 0);
                    break;
                case UNIT_TIME_DAY:
                    result = new SimpleUnit(unit, UNIT_CAT_TIME, LibStrings.unit_time_day, 1/86400.0, 0);
                    break;
                case UNIT_TIME_MONTH:
                    // A month is taken as 30.4167 days, so one month is 86400 × 30.4167 =
                    // 2628002.88 seconds.
                    result = new SimpleUnit(unit, UNIT_CAT_TIME, LibStrings.unit_time_month, 1/86400.0/30.4167, 0);
                    break;
                case UNIT_TIME_YEAR:
                    result = new SimpleUnit(unit, UNIT_CAT_TIME, LibStrings.unit_time_year, 1 / 86400.0 / 365.25, 0);
                    break;

                case UNIT_CAT_ANGLE:
                case UNIT_ANGLE_DEGREE:
                    result = new SimpleUnit(unit, UNIT_CAT_ANGLE, "°", 1, 0);
                    break;
                case UNIT_ANGLE_RADIAN:
                    // The factor turns degrees into radians: 180 × π/180 = π.
                    result = new SimpleUnit(unit, UNIT_CAT_ANGLE, null, 1 / 180.0 * Math.PI, 0);
                    break;
                case UNIT_ANGLE_DEGREEMS:
                    // Degree units pass values through unchanged and differ only in how Format
                    // writes them and in the hemisphere labels.
                    result = new DegreeUnit(unit, UNIT_CAT_ANGLE);
                    break;
                case UNIT_ANGLE_LATMS:
                    result = new DegreeUnit(unit, UNIT_CAT_ANGLE, LibStrings.unit_pos_north, LibStrings.unit_pos_south);
                    break;
                case UNIT_ANGLE_LONMS:
                    result = new DegreeUnit(unit, UNIT_CAT_ANGLE, LibStrings.unit_pos_east, LibStrings.unit_pos_west);
                    break;

                case UNIT_CAT_FRACTION:
                case UNIT_FRACTION_DECIMAL:
                    result = new SimpleUnit(unit, UNIT_CAT_FRACTION, null, 1, 0);
                    break;
                case UNIT_FRACTION_PERCENT:
                    // The base fraction becomes a percentage: 0.25 × 100 = 25.
                    result = new SimpleUnit(unit, UNIT_CAT_FRACTION, "%", 100, 0);
                    break;

                 case UNIT_CAT_TEMP:
                case UNIT_TEMP_CELCIUS:
                    result = new SimpleUnit(unit, UNIT_CAT_TEMP, LibStrings.unit_temp_celcius, 1, 0);
                    break;
                case UNIT_TEMP_KELVIN:
                    // Celsius is the base, so 0 °C becomes 0 × 1 + 273.15 = 273.15 K.
                    result = new SimpleUnit(unit, UNIT_CAT_TEMP, LibStrings.unit_temp_kelvin, 1, 273.15);
                    break;
                case UNIT_TEMP_FAHRENHEIT:
                    // 100 °C becomes 100 × 1.8 + 32 = 212 °F.
                    result = new SimpleUnit(unit, UNIT_CAT_TEMP, LibStrings.unit_temp_fahren, 1.8, 32);
                    break;

                case UNIT_CAT_STATUS:
                case UNIT_STATUS_SERVICECAT:
                    result = new SimpleUnit(unit, UNIT_CAT_STATUS, null, 1, 0);
                    break;
                case UNIT_STATUS_BYTEFLAGS:
                    result = new FlagsByteUnit();
                    break;

            }
            return result;
        }

    }
}
