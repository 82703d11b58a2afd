// Stand-in for Suprema's BioStar SDK (BSSDK) together with the BioLite Net reader it talks to: a simulated
// reader in memory, managed code only, written from the connector's calls. No native library, no network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// Keeps every simulated reader in static maps, one keyed by IP and one by open socket handle, all
/// guarded by the single Sync lock. PutReader replaces the reader at an IP and restarts the old
/// one, which drops its handles. BS_OpenSocket hands out a new handle only when a reader is known
/// at that IP with the same port. Most other BS_ calls resolve their handle through Call and give
/// BS_ERR_FAILED for an unknown one. Test code feeds cards, fingers and identifications through
/// Reader's public methods, and the SDK calls consume them.
/// </summary>
public static class BSSDK
{
    public const int BS_SUCCESS = 0;
    public const int BS_ERR_FAILED = -1;
    public const int BS_ERR_NOT_FOUND = -306;
    internal const int TEMPLATE_SIZE = 384;
    internal const int FINGER_SIZE = TEMPLATE_SIZE * 2;

    internal static readonly object Sync = new object();
    internal static readonly DateTime Epoch = new DateTime(1970, 1, 1);
    private static readonly Dictionary<string, Reader> _readers = new Dictionary<string, Reader>();
    private static readonly Dictionary<int, Reader> _handles = new Dictionary<int, Reader>();
    private static int _lastHandle;

    [StructLayout(LayoutKind.Sequential)]
    public struct BSLogRecord
    {
        public byte eventType;
        public ushort tnaEvent;
        public int eventTime;
        public uint userID;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BEUserHdr
    {
        public int version;
        public uint userID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] password;
        public ushort adminLevel;
        public ushort securityLevel;
        public uint accessGroupMask;
        public ushort numOfFinger;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public ushort[] fingerChecksum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] isDuress;
        public byte disabled;
        public byte opMode;
        public byte dualMode;
        public byte cardFlag;
        public byte cardVersion;
        public byte cardCustomID;
        public uint cardID;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSUserHdrEx
    {
        public BEUserHdr header;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSSysInfoConfig
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string firmwareVersion;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSTimeCodeElemEx
    {
        public ushort startTime;
        public ushort endTime;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSTimeCodeEx
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public BSTimeCodeElemEx[] codeElement;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSTimeScheduleEx
    {
        public int scheduleID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public BSTimeCodeEx[] timeCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public int[] holiday;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSAccessGroupEx
    {
        public int groupID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] name;
        public int numOfReader;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public uint[] readerID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public int[] scheduleID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public int[] reserved;
    }

    // The simulated reader: what was sent to it and what happened at it.
    public class Reader
    {
        private TimeSpan _clockOffset = TimeSpan.Zero;
        private uint? _card;
        private int _cardCustomID;
        private readonly Queue<byte[]> _fingers = new Queue<byte[]>();
        internal int LogPosition;

        internal Reader(string ip, int port, string firmwareVersion)
        {
            Ip = ip;
            Port = port;
            FirmwareVersion = firmwareVersion;
        }

        public string Ip { get; }
        public int Port { get; }
        public string FirmwareVersion { get; }
        public Dictionary<uint, (BEUserHdr Header, byte[] Templates)> Users { get; } = new Dictionary<uint, (BEUserHdr Header, byte[] Templates)>();
        public List<BSLogRecord> Log { get; } = new List<BSLogRecord>();
        public List<BSLogRecord> LogCache { get; } = new List<BSLogRecord>();
        public Dictionary<int, BSTimeScheduleEx> Schedules { get; } = new Dictionary<int, BSTimeScheduleEx>();
        public Dictionary<int, BSAccessGroupEx> AccessGroups { get; } = new Dictionary<int, BSAccessGroupEx>();
        public bool DoorLocked { get; internal set; } = true;
        public int Restarts { get; private set; }

        // Seconds since 1970 in the reader's local time.
        public int Clock
        {
            get { return (int)(DateTime.Now + _clockOffset - Epoch).TotalSeconds; }
            internal set { _clockOffset = Epoch.AddSeconds(value) - DateTime.Now; }
        }

        public void HoldCard(uint cardID, int cardCustomID)
        {
            lock (Sync)
            {
                _card = cardID;
                _cardCustomID = cardCustomID;
            }
        }

        public void PlaceFinger(byte[] template)
        {
            lock (Sync)
            {
                _fingers.Enqueue(template);
            }
        }

        public void Identify(uint userID, byte eventType, ushort tnaEvent)
        {
            lock (Sync)
            {
                BSLogRecord record = new BSLogRecord { eventType = eventType, tnaEvent = tnaEvent, eventTime = Clock, userID = userID };
                Log.Add(record);
                LogCache.Add(record);
            }
        }

        internal bool TakeCard(out uint cardID, out int cardCustomID)
        {
            lock (Sync)
            {
                bool held = _card.HasValue;
                cardID = _card ?? 0;
                cardCustomID = _cardCustomID;
                _card = null;
                return held;
            }
        }

        internal byte[] TakeFinger()
        {
            lock (Sync)
            {
                return _fingers.Count > 0 ? _fingers.Dequeue() : null;
            }
        }

        internal void Restart()
        {
            lock (Sync)
            {
                Restarts++;
                foreach (int handle in _handles.Where(h => h.Value == this).Select(h => h.Key).ToList())
                    _handles.Remove(handle);
            }
        }
    }

    public static Reader PutReader(string ip, int port, string firmwareVersion)
    {
        lock (Sync)
        {
            FindReader(ip)?.Restart();
            return _readers[ip] = new Reader(ip, port, firmwareVersion);
        }
    }

    public static Reader FindReader(string ip)
    {
        lock (Sync)
        {
            return _readers.TryGetValue(ip, out Reader reader) ? reader : null;
        }
    }

    private static Reader Open(int handle)
    {
        return _handles.TryGetValue(handle, out Reader reader) ? reader : null;
    }

    private static int Call(int handle, Func<Reader, int> action)
    {
        lock (Sync)
        {
            Reader reader = Open(handle);
            return reader == null ? BS_ERR_FAILED : action(reader);
        }
    }

    public static int BS_InitSDK()
    {
        return BS_SUCCESS;
    }

    public static int BS_OpenSocket(string ip, int port, ref int handle)
    {
        lock (Sync)
        {
            Reader reader = FindReader(ip);
            if (reader == null || reader.Port != port)
                return BS_ERR_FAILED;
            handle = ++_lastHandle;
            _handles[handle] = reader;
            return BS_SUCCESS;
        }
    }

    public static int BS_CloseSocket(int handle)
    {
        lock (Sync)
        {
            return _handles.Remove(handle) ? BS_SUCCESS : BS_ERR_FAILED;
        }
    }

    public static int BS_SetDeviceID(int handle, uint deviceID, int deviceType)
    {
        return Call(handle, reader => BS_SUCCESS);
    }

    public static int BS_Reset(int handle)
    {
        return Call(handle, reader =>
        {
            reader.Restart();
            return BS_SUCCESS;
        });
    }

    public static int BS_GetTime(int handle, ref int timeVal)
    {
        int clock = 0;
        int result = Call(handle, reader =>
        {
            clock = reader.Clock;
            return BS_SUCCESS;
        });
        timeVal = clock;
        return result;
    }

    public static int BS_SetTime(int handle, int timeVal)
    {
        return Call(handle, reader =>
        {
            reader.Clock = timeVal;
            return BS_SUCCESS;
        });
    }

    public static int BS_RelayControlEx(int handle, int deviceIndex, int relayIndex, bool lockDoor)
    {
        return Call(handle, reader =>
        {
            reader.DoorLocked = lockDoor;
            return BS_SUCCESS;
        });
    }

    public static int BS_EnrollUserBEPlus(int handle, IntPtr userHdr, byte[] templates)
    {
        return Call(handle, reader =>
        {
            BEUserHdr header = Marshal.PtrToStructure<BEUserHdr>(userHdr);
            byte[] stored = new byte[header.numOfFinger * FINGER_SIZE];
            Buffer.BlockCopy(templates, 0, stored, 0, Math.Min(stored.Length, templates.Length));
            reader.Users[header.userID] = (header, stored);
            return BS_SUCCESS;
        });
    }

    public static int BS_GetUserBEPlus(int handle, uint userID, IntPtr userHdr, byte[] templates)
    {
        return Call(handle, reader =>
        {
            if (!reader.Users.TryGetValue(userID, out (BEUserHdr Header, byte[] Templates) user))
                return BS_ERR_NOT_FOUND;
            Marshal.StructureToPtr(user.Header, userHdr, false);
            Buffer.BlockCopy(user.Templates, 0, templates, 0, Math.Min(user.Templates.Length, templates.Length));
            return BS_SUCCESS;
        });
    }

    public static int BS_GetAllUserInfoBEPlus(int handle, IntPtr userHdrs, ref int numOfUser)
    {
        int count = numOfUser;
        int result = Call(handle, reader =>
        {
            BEUserHdr[] headers = reader.Users.Values.Select(u => u.Header).Take(count).ToArray();
            for (int i = 0; i < headers.Length; i++)
                Marshal.StructureToPtr(headers[i], userHdrs + i * Marshal.SizeOf<BEUserHdr>(), false);
            count = headers.Length;
            return count == 0 ? BS_ERR_NOT_FOUND : BS_SUCCESS;
        });
        numOfUser = count;
        return result;
    }

    public static int BS_GetUserDBInfo(int handle, ref int numOfUser, ref int numOfAdmin)
    {
        int users = 0;
        int admins = 0;
        int result = Call(handle, reader =>
        {
            users = reader.Users.Count;
            admins = reader.Users.Values.Count(u => u.Header.adminLevel == 240);
            return BS_SUCCESS;
        });
        numOfUser = users;
        numOfAdmin = admins;
        return result;
    }

    public static int BS_DeleteUser(int handle, uint userID)
    {
        return Call(handle, reader => reader.Users.Remove(userID) ? BS_SUCCESS : BS_ERR_NOT_FOUND);
    }

    public static int BS_DeleteAllUser(int handle)
    {
        return Call(handle, reader =>
        {
            reader.Users.Clear();
            return BS_SUCCESS;
        });
    }

    public static int BS_GetLogCount(int handle, ref int numOfLog)
    {
        int count = 0;
        int result = Call(handle, reader =>
        {
            count = reader.Log.Count;
            return BS_SUCCESS;
        });
        numOfLog = count;
        return result;
    }

    public static int BS_ReadLog(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
    {
        Call(handle, reader =>
        {
            reader.LogPosition = 0;
            return BS_SUCCESS;
        });
        return BS_ReadNextLog(handle, startTime, endTime, ref numOfLog, logRecord);
    }

    public static int BS_ReadNextLog(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
    {
        int count = 0;
        int result = Call(handle, reader =>
        {
            count = WriteLog(reader.Log, reader.LogPosition, 8192, logRecord);
            reader.LogPosition += count;
            return BS_SUCCESS;
        });
        numOfLog = count;
        return result;
    }

    public static int BS_ReadLogCache(int handle, ref int numOfLog, IntPtr logRecord)
    {
        int count = 0;
        int result = Call(handle, reader =>
        {
            count = WriteLog(reader.LogCache, 0, 128, logRecord);
            reader.LogCache.RemoveRange(0, count);
            return BS_SUCCESS;
        });
        numOfLog = count;
        return result;
    }

    private static int WriteLog(List<BSLogRecord> log, int start, int most, IntPtr logRecord)
    {
        int count = Math.Max(0, Math.Min(most, log.Count - start));
        for (int i = 0; i < count; i++)
            Marshal.StructureToPtr(log[start + i], logRecord + i * Marshal.SizeOf<BSLogRecord>(), false);
        return count;
    }

    public static int BS_ClearLogCache(int handle)
    {
        return Call(handle, reader =>
        {
            reader.LogCache.Clear();
            return BS_SUCCESS;
        });
    }

    public static int BS_DeleteLog(int handle, int numOfLog, ref int lastEventID)
    {
        return Call(handle, reader =>
        {
            reader.Log.RemoveRange(0, numOfLog == 0 ? reader.Log.Count : Math.Min(numOfLog, reader.Log.Count));
            return BS_SUCCESS;
        });
    }

    public static int BS_DeleteTimeScheduleEx(int handle, int scheduleID)
    {
        return Call(handle, reader => reader.Schedules.Remove(scheduleID) ? BS_SUCCESS : BS_ERR_NOT_FOUND);
    }

    public static int BS_AddTimeScheduleEx(int handle, IntPtr schedule)
    {
        return Call(handle, reader =>
        {
            BSTimeScheduleEx timeSchedule = Marshal.PtrToStructure<BSTimeScheduleEx>(schedule);
            reader.Schedules[timeSchedule.scheduleID] = timeSchedule;
            return BS_SUCCESS;
        });
    }

    public static int BS_DeleteAccessGroupEx(int handle, int groupID)
    {
        return Call(handle, reader => reader.AccessGroups.Remove(groupID) ? BS_SUCCESS : BS_ERR_NOT_FOUND);
    }

    public static int BS_AddAccessGroupEx(int handle, IntPtr accessGroup)
    {
        return Call(handle, reader =>
        {
            BSAccessGroupEx group = Marshal.PtrToStructure<BSAccessGroupEx>(accessGroup);
            reader.AccessGroups[group.groupID] = group;
            return BS_SUCCESS;
        });
    }

    public static int BS_ReadCardIDEx(int handle, ref uint cardID, ref int customID)
    {
        uint card = 0;
        int custom = 0;
        int result = Call(handle, reader => reader.TakeCard(out card, out custom) ? BS_SUCCESS : BS_ERR_FAILED);
        cardID = card;
        customID = custom;
        return result;
    }

    public static int BS_ScanTemplate(int handle, byte[] templateData)
    {
        return Call(handle, reader =>
        {
            byte[] scan = reader.TakeFinger();
            if (scan == null)
                return BS_ERR_FAILED;
            Buffer.BlockCopy(scan, 0, templateData, 0, TEMPLATE_SIZE);
            return BS_SUCCESS;
        });
    }

    public static int BS_ReadSysInfoConfig(int handle, IntPtr sysInfoConfig)
    {
        return Call(handle, reader =>
        {
            Marshal.StructureToPtr(new BSSysInfoConfig { firmwareVersion = reader.FirmwareVersion }, sysInfoConfig, false);
            return BS_SUCCESS;
        });
    }
}
