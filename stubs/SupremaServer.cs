// Stand-in for the Suprema server (HTTP mode), which commands Suprema readers by their address. It reaches
// the simulated readers of the BSSDK stand-in and keeps what only it stores for the host, in plain tables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace SupremaServer
{
    public class SupremaServer
    {
        private readonly Dictionary<string, Site> _sites = new Dictionary<string, Site>();

        // What the server keeps for one reader.
        private class Site
        {
            public readonly DataTable Users = AccessUtils.AccessUtils.GenerateUserInformationTable();
            public readonly Dictionary<int, int> UserGroups = new Dictionary<int, int>();
            public readonly Dictionary<int, Hashtable> TimeZones = new Dictionary<int, Hashtable>();
            public readonly Dictionary<int, ArrayList> GroupTimeZones = new Dictionary<int, ArrayList>();
            public string Config = string.Empty;

            public Site()
            {
                Users.PrimaryKey = new[] { Users.Columns["EnrollNumber"] };
            }
        }

        public bool startServer;

        public void startService()
        {
            startServer = true;
        }

        private static BSSDK.Reader Reader(string ip)
        {
            BSSDK.Reader reader = BSSDK.FindReader(ip);
            if (reader == null)
                throw new InvalidOperationException("No reader answers at " + ip);
            return reader;
        }

        private Site For(string ip)
        {
            Reader(ip);
            if (!_sites.TryGetValue(ip, out Site site))
                _sites[ip] = site = new Site();
            return site;
        }

        public bool checkConnect(string ip)
        {
            return BSSDK.FindReader(ip) != null;
        }

        public bool PerformSetUserInfo(string ip, int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup)
        {
            Site site = For(ip);
            DataTable fingers = AccessUtils.AccessUtils.GenerateFingerTable();
            for (int i = 0; i < numberOfFingers && (i + 1) * BSSDK.FINGER_SIZE <= templates.Length; i++)
                fingers.Rows.Add(i, string.Empty, BSSDK.FINGER_SIZE, templates.Skip(i * BSSDK.FINGER_SIZE).Take(BSSDK.FINGER_SIZE).ToArray());
            site.Users.LoadDataRow(new object[] { enrollNumber, name, password.ToString(), privilege, enabled, RFIDCardnumber.ToString(), fingers, true, cardCustomID, new DataTable(), new DataTable() }, true);
            site.UserGroups[enrollNumber] = scheduleGroup;
            return true;
        }

        public DataTable BuildAllUserInfoTable(string ip, bool getFingerPrints)
        {
            DataTable dt = For(ip).Users.Copy();
            if (!getFingerPrints)
                foreach (DataRow row in dt.Rows)
                    row["FingerPrints"] = AccessUtils.AccessUtils.GenerateFingerTable();
            return dt;
        }

        public DataTable ReadUser(string ip, uint id)
        {
            DataTable users = For(ip).Users;
            DataRow row = users.Rows.Find((int)id);
            if (row == null)
                throw new InvalidOperationException("Unknown user " + id);
            DataTable dt = users.Clone();
            dt.ImportRow(row);
            return dt;
        }

        public bool DeleteEnrollData(string ip, int enrollNumber, int backupNumber)
        {
            Site site = For(ip);
            DataRow row = site.Users.Rows.Find(enrollNumber);
            if (row != null)
                site.Users.Rows.Remove(row);
            site.UserGroups.Remove(enrollNumber);
            return true;
        }

        public bool SetUserGroup(string ip, int enrollNumber, string idGroup, int userGroup)
        {
            Site site = For(ip);
            if (site.Users.Rows.Find(enrollNumber) == null)
                return false;
            site.UserGroups[enrollNumber] = userGroup;
            return true;
        }

        public DataTable GetGeneralLogData(string ip, int addHoursInDaylightSavings)
        {
            DataTable dt = AccessUtils.AccessUtils.GenerateGeneralLogTable();
            BSSDK.BSLogRecord[] records;
            lock (BSSDK.Sync)
            {
                records = Reader(ip).Log.ToArray();
            }
            foreach (BSSDK.BSLogRecord record in records)
            {
                DateTime time = BSSDK.Epoch.AddSeconds(record.eventTime);
                if (addHoursInDaylightSavings != 0 && TimeZoneInfo.Local.IsDaylightSavingTime(time))
                    time = time.AddHours(addHoursInDaylightSavings);
                dt.Rows.Add(record.userID.ToString(), 0, 0, 0, time, "-1", (int)record.tnaEvent);
            }
            return dt;
        }

        public bool ClearLog(string ip)
        {
            lock (BSSDK.Sync)
            {
                Reader(ip).Log.Clear();
            }
            return true;
        }

        public bool ClearAllData(string ip)
        {
            ClearLog(ip);
            Site site = For(ip);
            site.Users.Clear();
            site.UserGroups.Clear();
            return true;
        }

        public bool SetDeviceTime(string ip, int timeZoneGMT)
        {
            DateTime time = DateTime.Now;
            if (timeZoneGMT <= 12 && timeZoneGMT >= -12)
                time = time.AddHours(timeZoneGMT);
            Reader(ip).Clock = (int)(time - BSSDK.Epoch).TotalSeconds;
            return true;
        }

        public bool UnlockDoor(string ip, int delay, int doorNumber)
        {
            BSSDK.Reader reader = Reader(ip);
            reader.DoorLocked = false;
            Task.Delay(Math.Max(delay, 0)).ContinueWith(t => reader.DoorLocked = true);
            return true;
        }

        public bool Restart(string ip)
        {
            Reader(ip).Restart();
            return true;
        }

        public string FirmwareVersion(string ip)
        {
            return Reader(ip).FirmwareVersion;
        }

        public bool SetTZInfo(string ip, int timeZoneNumber, Hashtable weekTimeZone, uint serialNumber)
        {
            if (weekTimeZone.Values.Cast<AccessUtils.DayScheduleBlockCollection>().Any(day => day.Count > 5))
                throw new ArgumentException("A reader holds at most five blocks a day");
            For(ip).TimeZones[timeZoneNumber] = weekTimeZone;
            return true;
        }

        public bool SetGroupTZ(string ip, int groupId, ArrayList timeZoneIds, uint serialNumber)
        {
            if (timeZoneIds.Count > 32)
                throw new ArgumentException("A group holds at most 32 time zones");
            For(ip).GroupTimeZones[groupId] = timeZoneIds;
            return true;
        }

        public string ReadCard(string ip)
        {
            return Reader(ip).TakeCard(out uint cardID, out int cardCustomID) ? cardID + ";" + cardCustomID : "-1";
        }

        public byte[] StartEnroll(string ip, int userId, int fingerID)
        {
            BSSDK.Reader reader = Reader(ip);
            byte[] template = new byte[BSSDK.FINGER_SIZE];
            for (int i = 0; i < 2; i++)
            {
                byte[] scan = reader.TakeFinger();
                if (scan == null)
                    return null;
                Buffer.BlockCopy(scan, 0, template, i * BSSDK.TEMPLATE_SIZE, BSSDK.TEMPLATE_SIZE);
            }
            return template;
        }

        public bool SetConfigurations(string ip, bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            For(ip).Config = "dhcp=" + dhcp + ";useServer=" + useServer + ";syncTime=" + syncTime + ";ip=" + ipAddress + ";gateway=" + gateway + ";subnetMask=" + subnetMask + ";serverIP=" + serverIP + ";port=" + port;
            return true;
        }

        public string ReadConfig(string ip)
        {
            return For(ip).Config;
        }

        public string ReadSystemInfo(string ip)
        {
            BSSDK.Reader reader = Reader(ip);
            return "firmware=" + reader.FirmwareVersion + ";users=" + For(ip).Users.Rows.Count + ";logs=" + reader.Log.Count;
        }
    }
}
