/*
 * Builds the empty DataTable layouts that user, fingerprint and access-log data travel in, and
 * defines the timed blocks a day's schedule is made of. Each call returns a new table, so callers
 * can fill one without touching another.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;

namespace AccessUtils
{
    public static class AccessUtils
    {
        public static DataTable GenerateUserInformationTable()
        {
            DataTable dt = new DataTable("UserInformation");
            dt.Columns.Add("EnrollNumber", typeof(int));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Password", typeof(string));
            dt.Columns.Add("Privilege", typeof(int));
            dt.Columns.Add("Enabled", typeof(bool));
            dt.Columns.Add("CardNumber", typeof(string));
            // Each user row carries a whole table here, shaped by GenerateFingerTable; Faces and
            // Palms likewise hold nested tables.
            dt.Columns.Add("FingerPrints", typeof(DataTable));
            dt.Columns.Add("HasAccess", typeof(bool));
            dt.Columns.Add("CardCustomID", typeof(int));
            dt.Columns.Add("Faces", typeof(DataTable));
            dt.Columns.Add("Palms", typeof(DataTable));
            return dt;
        }

        public static DataTable GenerateFingerTable()
        {
            DataTable dt = new DataTable("Fingers");
            dt.Columns.Add("FingerIndex", typeof(int));
            dt.Columns.Add("TemplateString", typeof(string));
            dt.Columns.Add("TemplateSize", typeof(int));
            dt.Columns.Add("TemplateBytes", typeof(byte[]));
            return dt;
        }

        public static DataTable GenerateGeneralLogTable()
        {
            DataTable dt = new DataTable("GeneralLog");
            // A string here, while the user table keeps EnrollNumber as int, so matching log rows
            // to users needs a conversion.
            dt.Columns.Add("EnrollNumber", typeof(string));
            dt.Columns.Add("VerifyMode", typeof(int));
            dt.Columns.Add("InOutMode", typeof(int));
            dt.Columns.Add("WorkCode", typeof(int));
            dt.Columns.Add("DateTime", typeof(DateTime));
            dt.Columns.Add("CardNumber", typeof(string));
            dt.Columns.Add("TnaEvent", typeof(int));
            return dt;
        }
    }

    public class DayScheduleBlock
    {
        public DateTime StartHour { get; set; }
        public DateTime StopHour { get; set; }
    }

    /// <summary>
    /// One day's blocks; the tests build a week as a Hashtable from DayOfWeek to one of these
    /// collections.
    /// </summary>
    public class DayScheduleBlockCollection : Collection<DayScheduleBlock>
    {
    }
}
