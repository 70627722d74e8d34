/*
 * Gathers shared constants: file paths next to the started program, the assembly version, two
 * display texts, the ScheduledDay schedule entry, and enums for service commands, schedule kinds,
 * file kinds and logged data items.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Globalization;
using Base;

namespace Argos
{
    public class Definitions
    {
        public Definitions() { }

        /// <summary>
        /// Uses the entry assembly, so all file names below point into the folder of the program
        /// that was started, not of this library; these static initializers run once, on first use
        /// of the class.
        /// </summary>
        public static string exePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        public static string licenceFileName = Path.Combine(exePath, "ArgosConfig.licence");
        public static string printerConfigFileName = Path.Combine(exePath, "ArgosServiceConfig.ac");
        public static string saveStateFileName = Path.Combine(exePath, "ArgosService.state");
        public static string typeConfigFileName = Path.Combine(exePath, "ArgosTypes.ac");

        /// <summary>
        /// Taken from the executing assembly, which is this library, and copied into
        /// configFileVersion when the type is initialized.
        /// </summary>
        public static string VERSION_STRING = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static string configFileVersion = VERSION_STRING;
        public static DateTime NEVER = new DateTime(9999, 1, 1);

        public static CultureInfo deDE = new CultureInfo("de-DE"); //This is used to control the default language of WPF to German - a the System language may be any other.
        
        public static string NOT_READABLE = "Nicht auslesbar";
        public static string NOT_AVAILABLE = "Nicht verfügbar";

        public class ScheduledDay
        {
            private DateTime _dueDate;
            /// <summary>
            /// Reading the due date moves the stored month and day into the current year at
            /// dueHour:dueMinute; the stored year only decides whether activated is set. Example:
            /// stored 29 Feb 2024, read in 2025, gives 28 Feb 2025 08:00 and sets activated to
            /// true; nothing in this class sets it back to false.
            /// </summary>
            public DateTime dueDate
            {
                get
                {
                    DateTime n = DateTime.Now;

                    if (n.Year != _dueDate.Year)
                    {
                        activated = true;
                    }

                    // A 29 February falls on the 28th in a year without one.
                    return new DateTime(n.Year, _dueDate.Month, Math.Min(_dueDate.Day, DateTime.DaysInMonth(n.Year, _dueDate.Month)), dueHour, dueMinute, 0);
                }
                set { _dueDate = value; }
            }

            /// <summary>
            /// Reading this also runs the dueDate getter, so it can set activated too; it combines
            /// the already clamped day with overDueHour:overDueMinute.
            /// </summary>
            public DateTime overDueDate
            {
                get { return new DateTime(DateTime.Now.Year, dueDate.Month, dueDate.Day, overDueHour, overDueMinute, 0); }
            }

            public int dueHour = 8;
            public int dueMinute = 0;

            public int overDueHour = 12;
            public int overDueMinute = 0;

            public bool activated = false;
        }

        /// <summary>
        /// The explicit values fix each command's number, so adding or reordering members does not
        /// change them.
        /// </summary>
        public enum ArgosServiceCommand
        {
            StatusReport = 200,
            SendCounterMail = 201,
            SendTonerSummary = 202,
            SendConfigFile = 203,
            SendStateFile = 204,
            SendLogFile = 205
        }

        public enum ScheduleType
        {
            counterMail = 0,
            fixedMonthlyTonerSummary = 1,
            fixedMonthlyCounterSummary = 2

        }

        /// <summary>
        /// A separate type from the FileType nested in the data class; refer to each through its
        /// outer class.
        /// </summary>
        public enum FileType
        {
            ConfigFile,
            StateFile,
            LogFile
        }

        /// <summary>
        /// This enum and DataLogItemDetail both start with undefined = 0, so a default or unset
        /// value of either reads as undefined.
        /// </summary>
        public enum DataLogItemType
        {
            undefined=0,
            TotalPages,
            ColorPages,
            GrayPages,
            TonerValue,
            TonerOrder,
            TonerReplace,
            ConsumableValue,
            ConsumableOrder,
            ConsumableReplace
        }

        public enum DataLogItemDetail
        {
            undefined=0,
            Black,
            Cyan,
            Magenta,
            Yellow        
        }
    }
}
