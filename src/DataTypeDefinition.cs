/*
 * Maps element names of four data types (spot, simulated, force and gun data) to the unit text
 * shown beside their values. Each type has its own static lookup, built as a plain switch with no
 * shared state, so the methods can be called in any order. A name that is not listed gives an
 * empty string.
 */
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using Dcl.Base;
using Dcl.Data;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Taf.Base;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    public static class DataTypeDefinition
    {
        /// <summary>
        /// Matching is ordinal and case-sensitive, so "Tip_Force" gives an empty string; a null
        /// name takes the default branch instead of throwing.
        /// </summary>
        public static string GetSpotDataUnit(string elementName)
        {
            switch (elementName)
            {
                case "prog_no":
                    return "123...";
                case "tip_force":
                    return "N";
                case "plate_thickness":
                    return "mm";
                case "plate_tolerance":
                    return "mm";
                default:
                    break;
            }

            return string.Empty;
        }

        /// <summary>
        /// Each table is separate: "sim_time" gives "s" here, while "tip_force" gives an empty
        /// string even though the spot and force tables list it.
        /// </summary>
        public static string GetSimulatedDataUnit(string elementName)
        {
            switch (elementName)
            {
                case "sim_type":
                    return "123...";
                case "sim_time":
                    return "s";
                default:
                    break;
            }

            return string.Empty;
        }

        /// <summary>
        /// Shares tip_force, plate_thickness and plate_tolerance with the spot table, with the same
        /// units, and adds force_time in seconds; a unit changed in one table is not picked up by
        /// the other.
        /// </summary>
        public static string GetForceDataUnit(string elementName)
        {
            switch (elementName)
            {
                case "tip_force":
                    return "N";
                case "force_time":
                    return "s";
                case "plate_thickness":
                    return "mm";
                case "plate_tolerance":
                    return "mm";
                default:
                    break;
            }

            return string.Empty;
        }

        /// <summary>
        /// Counters give the "123..." text, wear and distance fields "mm", times and timeouts "s",
        /// deflection_force "N" and tip_wear_ratio "%".
        /// </summary>
        public static string GetGunDataUnit(string elementName)
        {
            switch (elementName)
            {
                case "weld_counter":
                    return "123...";
                case "max_nof_welds":
                    return "123...";
                case "curr_tip_wear":
                    return "mm";
                case "max_tip_wear":
                    return "mm";
                case "pre_close_time":
                    return "s";
                case "pre_equ_time":
                    return "s";
                case "post_equ_time":
                    return "s";
                case "open_time":
                    return "s";
                case "weld_timeout":
                    return "s";
                case "open_timeout":
                    return "s";
                case "close_timeout":
                    return "s";
                case "curr_wear_fix":
                    return "mm";
                case "wear_moveable":
                    return "mm";
                case "release_dist":
                    return "mm";
                case "deflection_dist":
                    return "mm";
                case "deflection_force":
                    return "N";
                case "deflection_time":
                    return "s";
                case "tip_wear_ratio":
                    return "%";
                default:
                    break;
            }

            return string.Empty;
        }
    }
}
