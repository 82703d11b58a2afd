/*
 * Connects the shared DeviceConnection interface to one Suprema terminal in one of two ways,
 * chosen per call from _supremaMode: BSSDK socket calls in TCP mode, or forwarding each request
 * with the device IP to a SupremaServer in HTTP mode. In TCP mode ConnectEthernet opens the socket
 * whose _handle later SDK calls use, then starts a repeating timer. That timer drains the device
 * log cache and raises UserVerify for each accepted record. Methods that issue SDK calls usually
 * stop the timer first and restart it on both success and failure. Failures mostly set _lastError
 * and _lastErrorString, raise ErrorConnectingDevice and return false, null or an empty value.
 */
using DeviceConnections;
using System;
using System.Collections;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using SupremaServer;

namespace SupremaBioLiteNetDeviceConnector
{
    /// <summary>
    /// In HTTP mode the overrides start the SupremaServer service on demand, when startServer is
    /// false, before delegating. No separate start call is needed before using any of them.
    /// </summary>
    public class SupremaBioLiteNetDeviceConnector : DeviceConnections.DeviceConnection
    {
        #region Constantes


        /// <summary>
        /// Bytes in one scanned template. Enrolment copies each scan into a slot of this size,
        /// while stored user records are read and written in blocks of TEMPLATE_SIZE * 2 = 768
        /// bytes per finger.
        /// </summary>
        private const int TEMPLATE_SIZE = 384;
        /// <summary>
        /// Scans taken per enrolment and the cap on fingers written by PerformSetUserInfo; it also
        /// sizes the fingerChecksum and isDuress arrays of the user header.
        /// </summary>
        private const int NUMBER_OF_SCANS = 2;
        /// <summary>
        /// Device type code passed to BS_SetDeviceID together with the serial number right after
        /// the socket is opened.
        /// </summary>
        private const int _deviceTypeSuprema = 2;
        /// <summary>
        /// Template bytes from the latest StartEnroll or StartEnrollWithReturn call; both methods
        /// replace the array rather than refilling the old one.
        /// </summary>
        private byte[] _templateFinal;
        #endregion
        /// <summary>
        /// Prefix for access group names written by SetGroupTZ, followed by an underscore and the
        /// group id.
        /// </summary>
        private const string ACCESS_GROUP_NAME = "AccessGroup";
        /// <summary>
        /// Prefix for time schedule names written by SetTZInfo, followed by an underscore and the
        /// schedule number.
        /// </summary>
        private const string ACCESS_TZ_NAME = "AccessTZ";
        /// <summary>
        /// SDK socket handle written by BS_OpenSocket in ConnectEthernet and passed to BSSDK calls
        /// in TCP mode; it is 0 until a connection succeeds, and Disconnect does not reset it.
        /// </summary>
        private int _handle;
        /// <summary>
        /// Repeating timer whose Elapsed handler polls the device log cache; it is created by the
        /// constructor and started only through StartRealTimeReads.
        /// </summary>
        private System.Timers.Timer _realTimeLog;

        /// <summary>
        /// Polling period in milliseconds; it becomes 1500 when the constructor receives zero or a
        /// negative value.
        /// </summary>
        private int _intervalTimerRealTime;

        public SupremaBioLiteNetDeviceConnector(string idDevice,
                                  string name,
                                  string location,
                                  uint serialNumber,
                                  string ip,
                                  int port,
                                  int intervalRealTime,
                                  int supremaMode,
                                  SupremaServer.SupremaServer supremaServer,
                                  bool timeDevice,
                                  bool accessDevice,
                                  bool deleteMovimentsAfterImport,
                                  bool isIntegrated,
                                  bool needCardConversion,
                                  bool needSentTwoCards,
                                  int numberToAddTwoCards,
                                  bool useGroups,
                                  int addHoursInDaylightSavings,
                                  int deviceTimeZone,
                                  int valueAddInSummerTime,
                                  bool timeAndAccessMovementDefinedInDevice,
                                  bool exclusiveTaskDevice,
                                  int secondsToIgnoreMovementsFromIntegrationDevice,
                                  bool realTimeMovs)
                        : base(idDevice,
                               name,
                               location,
                               serialNumber,
                               ip,
                               port,
                               intervalRealTime,
                               supremaMode,
                               supremaServer,
                               timeDevice,
                               accessDevice,
                               deleteMovimentsAfterImport,
                               isIntegrated,
                               needCardConversion,
                               needSentTwoCards,
                               numberToAddTwoCards,
                               useGroups,
                               addHoursInDaylightSavings,
                               deviceTimeZone,
                               valueAddInSummerTime,
                               timeAndAccessMovementDefinedInDevice,
                               exclusiveTaskDevice,
                               secondsToIgnoreMovementsFromIntegrationDevice,
                               realTimeMovs)
        {
            _handle = 0;
            // Zero or negative intervals fall back to 1500 ms here; the base constructor has
            // already been given the original value.
            if (!(intervalRealTime > 0))
                intervalRealTime = 1500;
            // This must be stored before LoadInitialData, which copies it into Timer.Interval.
            // Swapping the two lines would assign 0, and Timer.Interval throws ArgumentException
            // for values of zero or below.
            _intervalTimerRealTime = intervalRealTime;
            LoadInitialData();
            _timeTrackDeviceType = TimeTrackDevicesType.SUPREMABIOLITE;
            _deviceType = DeviceConnections.DeviceConnection.DevicesType.SUPREMABIOLITE;
            
            // Initialises BSSDK unless _supremaInitSDK already records a successful BS_InitSDK;
            // ConnectEthernet repeats the same check before opening a socket.
            if (!_supremaInitSDK)
            {
                InitSDK();
            }
        }

        private void LoadInitialData()
        {
            // AutoReset keeps its default of true. Once started, the handler runs every
            // _intervalTimerRealTime ms on a thread-pool thread until StopRealTimeReads stops it.
            _realTimeLog = new System.Timers.Timer();
            _realTimeLog.Interval = this._intervalTimerRealTime;
            _realTimeLog.Elapsed += new ElapsedEventHandler(_realTimeLog_Elapsed);
        }

        private void _realTimeLog_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Starts at IntPtr.Zero so the finally block can run even when the allocation itself
            // throws; FreeHGlobal does nothing for IntPtr.Zero.
            IntPtr pLogRecord = IntPtr.Zero;
            try
            {
                // Room for 128 log records. BS_ReadLogCache writes the records it returns into
                // this block and their number into nLogCount.
                pLogRecord = Marshal.AllocHGlobal(128 * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)));
                int nLogCount = 0;
                BSSDK.BS_ReadLogCache(_handle, ref nLogCount, pLogRecord);
                for (int i = 0; i < nLogCount; i++)
                {
                    // Each record is copied out at base + i * SizeOf(BSLogRecord); e.g. the third
                    // record (i = 2) starts two record sizes past pLogRecord.
                    BSSDK.BSLogRecord record = (BSSDK.BSLogRecord)Marshal.PtrToStructure(new IntPtr(pLogRecord.ToInt64() + (i * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)))), typeof(BSSDK.BSLogRecord));
                    // Records with userID 0 and records with eventType 23 raise no event.
                    if (record.userID != 0 && record.eventType != 23)
                    {
                        // eventTime counts seconds from the start of 1970, so 3600 maps to one
                        // hour past that point; the result is used as local wall-clock time with
                        // no zone conversion.
                        DateTime logTime = (new DateTime(1970, 1, 1)).AddSeconds(record.eventTime);
                        // When local daylight saving time is in force at logTime,
                        // AddHoursInDaylightSavings hours are added, so 2 turns 09:00 into 11:00.
                        // A setting of 0 skips the check entirely.
                        if (AddHoursInDaylightSavings != 0 && TimeZoneInfo.Local.IsDaylightSavingTime(logTime))
                        {
                            logTime = logTime.AddHours(AddHoursInDaylightSavings);
                        }

                        // Timestamps in the year 2000 or earlier are dropped, including records
                        // whose eventTime is 0, which map to 1970.
                        if (logTime.Year > 2000)
                        {
                            // Each accepted record goes out through UserVerify with the user id,
                            // event type, adjusted time and tnaEvent. Any exception ends the loop
                            // via the catch, so later records in the same batch are not reported.
                            UserVerify(this, new DeviceConnVerifyEventArgs(_idDevice, _name, _ip, Convert.ToInt32(record.userID), Convert.ToInt32(record.eventType), logTime, 1, "-1", "-1", Convert.ToInt32(record.tnaEvent), -1));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage("Error _realTimeLog_Elapsed on device" + _name, ex);
            }
            finally
            {
                // Runs on every path, so the 128-record buffer is released on each tick whether or
                // not the read succeeded.
                Marshal.FreeHGlobal(pLogRecord);
            }
        }

        public override bool InitSDK()
        {
            // Returns true at once when the flag is set. The flag is set only after BS_InitSDK
            // returns 0, so a failed initialisation is tried again on the next call.
            if (_supremaInitSDK)
                return true;

            int result = BSSDK.BS_InitSDK();

            if (result != 0)
            {
                return false;
            }

            _supremaInitSDK = true;
            return true;
        }
        public override bool ConnectEthernet()
        {
            try
            {
                int result = 0;

                if (!_supremaInitSDK)
                {
                    LogMessage("ConnectEthernet: InitSDK();  ");
                    InitSDK();
                }

                // HTTP mode opens no socket: it starts the server if needed, marks the device
                // connected and raises ConnectedDevice. The real-time timer is not started in this
                // mode.
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    this._connected = true;
                    this.ConnectedDevice(this, this._idDevice);
                    return true;
                }

                LogMessage("this._ip:  " + this._ip);
                LogMessage("this._port:  " + this._port);
                LogMessage("_handle:  " + _handle);

                // On success BS_OpenSocket writes the new handle into _handle through the ref
                // argument. A nonzero result throws before any device id is set.
                result = BSSDK.BS_OpenSocket(this._ip, this._port, ref this._handle);

                LogMessage("device: " + this._name + ", handle: " + this._handle);
                if (result != 0)
                {
                    LogMessage("BSSDK.BS_OpenInternalUDP:  " + result);
                    throw new Exception("Error Open Socket: ");
                }

                // Binds the handle to this terminal's serial number and device type. On failure
                // the socket just opened is closed before the exception is thrown, so no handle
                // stays open.
                result = BSSDK.BS_SetDeviceID(this._handle, this._serialNumber, _deviceTypeSuprema);
                if (result != 0)
                {
                    LogMessage("BSSDK.BS_SetDeviceID:  " + result);
                    BSSDK.BS_CloseSocket(this._handle);
                    throw new Exception("BS_SetDeviceID");
                }
                // A failure of BS_ClearLogCache is only logged; the connection still counts as
                // made and ConnectedDevice still fires.
                result = BSSDK.BS_ClearLogCache(this._handle);
                if (result != 0)
                {
                    LogMessage("ERROR: BSSDK.BS_ClearLogCache:  " + result);
                }
                this._connected = true;
                this.ConnectedDevice(this, this._idDevice);

                // Real-time polling starts only after the socket and device id are set, because
                // the timer handler reads through _handle.
                StartRealTimeReads();

                return true;
            }
            catch (Exception ex)
            {
                // Every failure above, thrown or not, ends here. _connected becomes false and the
                // error event carries CONNECTING_IN_SUPREMA_BIOENTRY.
                this._connected = false;
                LogMessage("ConnectEthernet: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.CONNECTING_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool ConnectCOM()
        {
            try
            {
                // The method always takes the catch path, so it raises a COMMUNICATION_ERROR event
                // and returns false.
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("ConnectCom: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool Disconnect()
        {
            try
            {
                // HTTP mode keeps no socket, so this returns true without changing _connected or
                // raising DisconnectedDevice.
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    return true;
                }

                // Only a zero result clears _connected, raises DisconnectedDevice and stops the
                // timer; _handle keeps its old value.
                int result = BSSDK.BS_CloseSocket(this._handle);
                if (result == 0)
                {
                    this._connected = false;
                    this.DisconnectedDevice(this, this._idDevice);
                    StopRealTimeReads();
                    return true;
                }
                else
                {
                    // A nonzero close result goes to the catch, which reports UNDEFINED_ERROR and
                    // leaves _connected and the timer as they were.
                    throw new System.Exception();
                }
            }
            catch (Exception ex)
            {
                LogMessage("Disconnect: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.UNDEFINED_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool EnableDevice(bool enable)
        {
            try
            {
                // Reports success without any device call in either mode.
                return true;
            }
            catch (System.Exception ex)
            {
                LogMessage("EnableDevice: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.ENABLING_DEVICE_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool ClearLog(bool byPeriod, System.DateTime startDate, System.DateTime endDate)
        {
            try
            {
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    // HTTP mode passes only the device IP to SupremaServer.ClearLog and returns
                    // its result directly.
                    return this._supremaServer.ClearLog(this._ip);
                }

                int lastEventID = 0;
                int result = BSSDK.BS_DeleteLog(this._handle, 0, ref lastEventID);
                if (result != 0)
                {
                    throw new System.Exception();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogMessage("ClearLog: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.CLEARING_LOG_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }

        }

        public override bool ClearAllData()
        {
            try
            {
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    return this._supremaServer.ClearAllData(this._ip);
                }

                int lastEventID = 0;
                // Logs are deleted before users. If BS_DeleteLog fails the users stay untouched;
                // if BS_DeleteAllUser fails, the log is already gone.
                int result = BSSDK.BS_DeleteLog(this._handle, 0, ref lastEventID);
                if (result != 0)
                {
                    throw new System.Exception();
                }

                result = BSSDK.BS_DeleteAllUser(this._handle);
                if (result != 0)
                {
                    throw new System.Exception();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogMessage("ClearAllData: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.CLEARING_DATA_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }

        }

        public override bool SetDeviceTime(int timeZoneGMT)
        {
            try
            {
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    // HTTP mode passes timeZoneGMT to the server and skips all the local time
                    // arithmetic below.
                    return this._supremaServer.SetDeviceTime(this._ip, timeZoneGMT);
                }

                StopRealTimeReads();

                // Timer.Stop does not wait for an Elapsed handler that is already running. The 200
                // ms pause gives such a log read time to finish before the next SDK call uses the
                // same handle.
                Thread.Sleep(200);

                DateTime currentTime = DateTime.Now;
                // The offset is applied only within -12..12 hours. For example, timeZoneGMT 3
                // turns a local 10:00 into 13:00, while 20 leaves the local time unchanged.
                if ((timeZoneGMT <= 12) && (timeZoneGMT >= -12))
                {
                    currentTime = currentTime.AddHours(timeZoneGMT);
                }

                // The summer-time extra is decided from the current local clock, not from the
                // shifted currentTime, and stacks on the offset. With timeZoneGMT 1 and
                // ValueAddInSummerTime 1 during summer time, local 10:00 is sent as 12:00.
                if (ValueAddInSummerTime != 0 && TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now))
                {
                    currentTime = currentTime.AddHours(ValueAddInSummerTime);
                }

                // Yields whole seconds since the start of 1970: epoch ticks are subtracted and the
                // difference divided by 10,000,000 ticks per second. currentTime is a shifted
                // local wall clock, so that is what the device receives, not UTC.
                int gmtTime = (int)((currentTime.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000000);
                int result = BSSDK.BS_SetTime(this._handle, gmtTime);
                if (result != 0)
                {
                    throw new System.Exception();
                }

                StartRealTimeReads();
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("SetDeviceTime: " + ex.Message, ex);
                // The catch restarts polling too, so a failed BS_SetTime does not leave real-time
                // reads stopped.
                StartRealTimeReads();
                this._lastError = DeviceConnections.DeviceConnection.LastError.SETING_TIME_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }


        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, byte[] faceTemplates)
        {
            // Uses schedule group 255, which PerformSetUserInfo turns into accessGroupMask
            // 0xFFFFFFFF.
            return PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, cardCustomID, 255);
        }

        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            // Same as the overload above, but the caller's scheduleGroup goes into the access
            // group mask.
            return PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, cardCustomID, scheduleGroup);
        }

        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces)
        {
            // The overload taking the card number as a string makes no device call and returns
            // true.
            return true;
        }
        /***
 * enrollNumber                                                                                            
 * pas RFID 1 <= password <= 16                                                                            
 * Nivel de privilegio define cartao RFID 240 (admin) 241 (user)                                           
 ***/
        private bool PerformSetUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup)
        {
            try
            {
                // HTTP mode hands every argument, including the uint card number and
                // scheduleGroup, to SupremaServer.PerformSetUserInfo and returns its result.
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    return this._supremaServer.PerformSetUserInfo(this._ip, enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, cardCustomID, scheduleGroup);
                }

                StopRealTimeReads();

                Thread.Sleep(200);

                // An empty array is replaced by 768 zero bytes, one finger block, so callers
                // sending no templates must pass numberOfFingers 0 or 1. With 2, the checksum loop
                // reads past those 768 bytes and fails into the catch.
                if (templates.Length == 0)
                {
                    templates = new byte[TEMPLATE_SIZE * 2];

                }
                int fingerChecksum = 0;

                // At most NUMBER_OF_SCANS (2) fingers are written. For example, numberOfFingers 4
                // becomes 2, and only the first 2 * 768 template bytes get checksums.
                if (numberOfFingers > NUMBER_OF_SCANS)
                {
                    numberOfFingers = NUMBER_OF_SCANS;
                }

                // cardFlag is set to 0 in this block and to 1 further down, so the stored header
                // carries 1.
                BSSDK.BEUserHdr userHdr = new BSSDK.BEUserHdr();
                userHdr.fingerChecksum = new UInt16[NUMBER_OF_SCANS];
                userHdr.isDuress = new Byte[NUMBER_OF_SCANS];
                userHdr.cardFlag = 0;
                userHdr.cardVersion = 19;
                userHdr.dualMode = 0;
                userHdr.numOfFinger = (ushort)numberOfFingers;
                userHdr.userID = (uint)enrollNumber;
                userHdr.securityLevel = 260;
                userHdr.opMode = 0;
                userHdr.cardCustomID = 0;
                userHdr.version = 19;
                // The top three bytes of the mask are 0xFF and scheduleGroup is added to the low
                // byte. Group 3 gives 0xFFFFFF03, and the default 255 from the first overload
                // gives 0xFFFFFFFF.
                userHdr.accessGroupMask = 0xFFFFFF00;
                userHdr.accessGroupMask += (uint)scheduleGroup;

                userHdr.cardFlag = 1;


                try
                {
                    // Convert.ToByte throws OverflowException outside 0..255, so cardCustomID 300
                    // or -1 is stored as 1 after logging.
                    userHdr.cardCustomID = Convert.ToByte(cardCustomID);
                }
                catch (Exception ex)
                {
                    LogMessage("Error converting cardCustomID!", ex);
                    userHdr.cardCustomID = 1;
                }
                try
                {
                    // The password is stored as the text of the number in a zeroed 17-byte field;
                    // 1234 becomes the bytes of "1234" followed by 13 zeros. An int's text is at
                    // most 11 characters, so the copy fits.
                    userHdr.password = new byte[17];

                    byte[] passwordBuffer = Encoding.Default.GetBytes(password.ToString());
                    Buffer.BlockCopy(passwordBuffer, 0, userHdr.password, 0, passwordBuffer.Length);
                }
                catch (Exception ex)
                {
                    LogMessage("Error converting password!", ex);
                    // If the conversion still fails, the field becomes an empty array and
                    // enrolment goes on.
                    userHdr.password = new byte[0];
                }

                if (enabled)
                {
                    userHdr.disabled = 0;
                }
                else
                {
                    userHdr.disabled = 1;
                }
                // Each finger's checksum is the byte sum of its 768-byte block starting at i *
                // 768, truncated to 16 bits by the cast. A block of all 0xFF sums to 195840 and is
                // stored as 195840 - 2 * 65536 = 64768. templates must hold numberOfFingers * 768
                // bytes.
                for (int i = 0; i < numberOfFingers; i++)
                {
                    fingerChecksum = 0;
                    for (int end = (i * TEMPLATE_SIZE * 2); end < (i + 1) * TEMPLATE_SIZE * 2; end++)
                    {
                        fingerChecksum += templates[end];
                    }

                    userHdr.fingerChecksum[i] = (ushort)fingerChecksum;
                }

                // Privilege 0 maps to adminLevel 241, and privileges 1, 2, 3 and 14 map to 240.
                // Any other value leaves adminLevel at 0 from the new header.
                if (privilege == 0)
                {
                    userHdr.adminLevel = 241;
                }
                else if (privilege == 1 || privilege == 2 || privilege == 3 || privilege == 14)
                {
                    userHdr.adminLevel = 240;
                }

                userHdr.cardID = RFIDCardnumber;


                IntPtr sendUserHeader = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSUserHdrEx)));


                Marshal.StructureToPtr(userHdr, sendUserHeader, true);



                int result = BSSDK.BS_EnrollUserBEPlus(this._handle, sendUserHeader, templates);
                // The unmanaged copy of the header is freed right after BS_EnrollUserBEPlus
                // returns, before the result is checked, so the error path below has nothing left
                // to free.
                Marshal.FreeHGlobal(sendUserHeader);

                if (result != 0)
                {
                    LogMessage("result BS_EnrollUserBEPlus : " + result);
                    throw new System.Exception();
                }

                StartRealTimeReads();
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("PerfomSetUserInfo: " + ex.Message, ex);
                // Polling restarts on the error path as well as after a successful enrolment.
                StartRealTimeReads();
                this._lastError = DeviceConnections.DeviceConnection.LastError.SETTING_USER_INFO_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }

        }

        public override DataTable GetUserInfo(int dwEnrollNumber)
        {
            try
            {
                // The timer is stopped with no pause before ReadUser. In HTTP mode both timer
                // calls do nothing, since they only drive the timer in TCP mode.
                StopRealTimeReads();

                // ReadUser throws when the SDK read fails. The catch turns that into a null result
                // and a GETTING_USER_INFO_IN_SUPREMA_BIOENTRY event.
                DataTable dt = ReadUser((uint)dwEnrollNumber);


                StartRealTimeReads();

                return dt;
            }
            catch (Exception ex)
            {
                LogMessage("GetUserInfo: " + ex.Message, ex);
                StartRealTimeReads();
                this._lastError = DeviceConnections.DeviceConnection.LastError.GETTING_USER_INFO_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        private DataTable BuildAllUserInfoTable(bool getFingerPrints)
        {
            try
            {
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    // getFingerPrints reaches the server only in HTTP mode; the TCP path below
                    // reads templates for every user.
                    return this._supremaServer.BuildAllUserInfoTable(this._ip, getFingerPrints);
                }

                StopRealTimeReads();

                // Rows are added positionally, so the value order in Rows.Add below must keep
                // matching the columns that GenerateUserInformationTable defines.
                DataTable dt = AccessUtils.AccessUtils.GenerateUserInformationTable();

                int nUserCount = 0;
                int nAdminCount = 0;
                // nUserCount sizes the buffer for the bulk header read. With 0 users the buffer
                // has zero length and the loop adds no rows.
                int result = BSSDK.BS_GetUserDBInfo(this._handle, ref nUserCount, ref nAdminCount);
                if (result != 0)
                {
                    LogMessage("Error: BS_GetUserDBInfo: " + result);
                    throw new System.Exception();
                }

                BSSDK.BEUserHdr[] userHdrs = new BSSDK.BEUserHdr[nUserCount];

                IntPtr pUserAllData = Marshal.AllocHGlobal(nUserCount * Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
                // BS_ERR_NOT_FOUND is accepted alongside 0, so that result yields an empty or
                // partial table rather than an error. The loop uses the count this call writes
                // back into nUserCount.
                result = BSSDK.BS_GetAllUserInfoBEPlus(this._handle, pUserAllData, ref nUserCount);
                if (result != 0 && result != BSSDK.BS_ERR_NOT_FOUND)
                {
                    LogMessage("Error: BS_GetAllUserInfoBEPlus: " + result);
                    Marshal.FreeHGlobal(pUserAllData);
                    throw new System.Exception();
                }
                for (int i = 0; i < nUserCount; i++)
                {
                    userHdrs[i] = (BSSDK.BEUserHdr)Marshal.PtrToStructure(new IntPtr(pUserAllData.ToInt64() + (i * Marshal.SizeOf(typeof(BSSDK.BEUserHdr)))), typeof(BSSDK.BEUserHdr));
                    // Templates are fetched per user with a separate BS_GetUserBEPlus call. One
                    // failing user aborts the whole table: the buffer is freed and
                    // BUILD_ALLUERINFO_TABLE_IN_SUPREMA_BIOENTRY is reported.
                    DataTable dtFingerTemplates = GetUserTemplates(userHdrs[i].userID, userHdrs[i].numOfFinger);
                    if (dtFingerTemplates == null)
                    {
                        Marshal.FreeHGlobal(pUserAllData);
                        throw new System.Exception();
                    }

                    int accessLevel = 0;
                    // adminLevel 241 maps to access level 0 and 240 maps to 1; any other value
                    // also gives 0.
                    if (userHdrs[i].adminLevel == 241)
                    {
                        accessLevel = 0;
                    }
                    else if(userHdrs[i].adminLevel == 240)
                    {
                        accessLevel = 1;
                    }

                    int cardCustomId = 1;

                    try
                    {
                        cardCustomId = Convert.ToInt32(userHdrs[i].cardCustomID);
                    }
                    catch
                    {
                        cardCustomId = 1;
                    }

                    // The password field is decoded as UTF-8 and all NUL characters removed, so a
                    // field written by PerformSetUserInfo for 1234 reads back as "1234".
                    string password = Encoding.UTF8.GetString(userHdrs[i].password);
                    password = password.Replace("\0", string.Empty);

                    // The enabled column is the negation of disabled, so 0 becomes true and any
                    // nonzero value false. Copy gives each row its own finger table.
                    dt.Rows.Add(userHdrs[i].userID,
                                "",
                                password,
                                accessLevel,
                                !Convert.ToBoolean(userHdrs[i].disabled),
                                userHdrs[i].cardID.ToString(),
                                dtFingerTemplates.Copy(),
                                true,
                                cardCustomId,
                                new DataTable(),
                                new DataTable());
                }

                Marshal.FreeHGlobal(pUserAllData);

                StartRealTimeReads();

                return dt;
            }
            catch (Exception ex)
            {
                LogMessage("BuildAllUserInfoTable: " + ex.Message, ex);
                StartRealTimeReads();
                this._lastError = DeviceConnections.DeviceConnection.LastError.BUILD_ALLUERINFO_TABLE_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        public override DataTable GetAllUserInfo()
        {

            return BuildAllUserInfoTable(true);
        }


        private DataTable GetUserTemplates(uint ID, ushort numberOfFingers)
        {
            // Returns null instead of throwing when BS_GetUserBEPlus fails, and
            // BuildAllUserInfoTable turns that into an exception. Each finger becomes a row
            // holding its index, an empty string, the length 768 and the bytes.
            DataTable dt = AccessUtils.AccessUtils.GenerateFingerTable();

            // The buffer holds one 768-byte block per finger; 2 fingers need 1536 bytes, and 0
            // fingers give an empty buffer and an empty table.
            byte[] templates = new byte[TEMPLATE_SIZE * 2 * numberOfFingers];
            byte[] templateForFinger = new byte[TEMPLATE_SIZE * 2];

            IntPtr pUserData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
            int result = BSSDK.BS_GetUserBEPlus(this._handle, ID, pUserData, templates);
            if (result != 0)
            {
                Marshal.FreeHGlobal(pUserData);
                return null;
            }


            for (int j = 0; j < numberOfFingers; j++)
            {
                Buffer.BlockCopy(templates, j * TEMPLATE_SIZE * 2, templateForFinger, 0, TEMPLATE_SIZE * 2);
                // Clone is required because templateForFinger is reused for every finger. Without
                // it, all rows would share one array holding the last finger's bytes.
                dt.Rows.Add(j,
                            string.Empty,
                            TEMPLATE_SIZE * 2,
                            templateForFinger.Clone());
            }

            Marshal.FreeHGlobal(pUserData);
            return dt;
        }

        private DataTable ReadUser(uint ID)
        {
            if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
            {
                if (!this._supremaServer.startServer)
                {
                    this._supremaServer.startService();
                }

                return this._supremaServer.ReadUser(this._ip, ID);
            }

            DataTable dt = AccessUtils.AccessUtils.GenerateUserInformationTable();
            DataTable dtFingers = AccessUtils.AccessUtils.GenerateFingerTable();

            // Room for five 768-byte blocks (3840 bytes), whatever number of fingers the user
            // actually has.
            byte[] templates = new byte[TEMPLATE_SIZE * 2 * 5];
            IntPtr userHdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
            int result = BSSDK.BS_GetUserBEPlus(this._handle, ID, userHdr, templates);
            if (result != 0)
            {
                Marshal.FreeHGlobal(userHdr);
                // Unlike GetUserTemplates, a failed read throws here; GetUserInfo catches it and
                // returns null.
                throw new System.Exception();
            }
            // The header is copied into managed memory before the unmanaged block is freed, and
            // its numOfFinger drives the loop below.
            BSSDK.BEUserHdr userHeader = (BSSDK.BEUserHdr)Marshal.PtrToStructure(userHdr, typeof(BSSDK.BEUserHdr));
            Marshal.FreeHGlobal(userHdr);

            byte[] templateForFinger = new byte[TEMPLATE_SIZE * 2];
            for (int i = 0; i < userHeader.numOfFinger; i++)
            {
                Buffer.BlockCopy(templates, i * TEMPLATE_SIZE * 2, templateForFinger, 0, TEMPLATE_SIZE * 2);
                dtFingers.Rows.Add(i,
                                   string.Empty,
                                   TEMPLATE_SIZE * 2,
                                   templateForFinger.Clone());
            }

            int cardCustomId = 1;

            try
            {
                cardCustomId = Convert.ToInt32(userHeader.cardCustomID);
            }
            catch (Exception ex)
            {
                LogMessage("ReadUser: " + ex.Message, ex);
                cardCustomId = 1;
            }

            // Only adminLevel 240 maps to access level 1 and everything else gives 0. Otherwise
            // the row layout matches the one BuildAllUserInfoTable writes.
            dt.Rows.Add(userHeader.userID,
                        "",
                        Encoding.UTF8.GetString(userHeader.password).Replace("\0", string.Empty),
                        userHeader.adminLevel == 240 ? 1 : 0,
                        !Convert.ToBoolean(userHeader.disabled),
                        userHeader.cardID.ToString(),
                        dtFingers.Copy(),
                        true,
                        cardCustomId,
                        new DataTable(),
                        new DataTable());
            return dt;
        }

        public override DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm)
        {

            // Delegates exactly like the parameterless overload, with fingerprints requested.
            return BuildAllUserInfoTable(true);
        }

        public override string FirmwareVersion()
        {
            try
            {
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    return this._supremaServer.FirmwareVersion(this._ip);
                }

                // BS_ReadSysInfoConfig fills the block, which is copied into a managed
                // BSSysInfoConfig before being freed; firmwareVersion comes from that copy. A
                // failure returns string.Empty and raises GETTING_FIRMWARE_IN_SUPREMA.
                IntPtr sysInfoHdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSSysInfoConfig)));
                if (BSSDK.BS_ReadSysInfoConfig(this._handle, sysInfoHdr) != 0)
                {
                    Marshal.FreeHGlobal(sysInfoHdr);
                    throw new System.Exception();
                }

                BSSDK.BSSysInfoConfig sysInfo = (BSSDK.BSSysInfoConfig)Marshal.PtrToStructure(sysInfoHdr, typeof(BSSDK.BSSysInfoConfig));
                string firmware = sysInfo.firmwareVersion;

                Marshal.FreeHGlobal(sysInfoHdr);


                return firmware;
            }
            catch (Exception ex)
            {
                LogMessage("FirmwareVersion: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.GETTING_FIRMWARE_IN_SUPREMA;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        public override DataTable GetGeneralLogData(bool byPeriod, System.DateTime startDate, System.DateTime endDate)
        {
            try
            {
              

                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }
                
                    // HTTP mode passes the base AddHoursInDaylightSavings value to the server
                    // instead of adjusting times here.
                    return this._supremaServer.GetGeneralLogData(this._ip, base.AddHoursInDaylightSavings);
                }

                StopRealTimeReads();


                int count = 0;
                int totalRead = 0;
                int succRead = 0;

                DataTable dtGenAttLog = AccessUtils.AccessUtils.GenerateGeneralLogTable();
                int result = BSSDK.BS_GetLogCount(this._handle, ref count);
                // If the first BS_GetLogCount fails, the connection is rebuilt once: Disconnect, a
                // 2 s pause, then ConnectEthernet, which restarts the timer. StopRealTimeReads and
                // another 2 s follow before a second try. Both reconnect steps raise their own
                // events, and a second failure throws.
                if (result != 0)
                {
                    Disconnect();
                    Thread.Sleep(2000);
                    ConnectEthernet();
                    StopRealTimeReads();
                    Thread.Sleep(2000);
                    result = BSSDK.BS_GetLogCount(this._handle, ref count);
                }

                if (result != 0)
                {
                    LogMessage("Error Getting BS_GetLogCount: " + result);
                    throw new System.Exception();
                }

                // The buffer holds count records. Each read below writes into it at offset
                // totalRead * record size.
                IntPtr pLogRecord = Marshal.AllocHGlobal(count * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)));
                // The first call uses BS_ReadLog and later calls use BS_ReadNextLog. The loop
                // repeats only while a call returns exactly 8192 records; calls returning 8192 and
                // then 1808 end with totalRead 10000.
                do
                {
                    IntPtr offSet = new IntPtr(pLogRecord.ToInt64() + (totalRead * Marshal.SizeOf(typeof(BSSDK.BSLogRecord))));
                    if (totalRead == 0)
                    {
                        result = BSSDK.BS_ReadLog(this._handle, 0, 0, ref succRead, offSet);
                    }
                    else
                    {
                        result = BSSDK.BS_ReadNextLog(this._handle, 0, 0, ref succRead, offSet);
                    }

                    if (result != 0)
                    {
                        Marshal.FreeHGlobal(pLogRecord);
                        throw new System.Exception();
                    }

                    totalRead += succRead;

                } while (succRead == 8192);

                for (int j = 0; j < totalRead; j++)
                {
                    BSSDK.BSLogRecord record = (BSSDK.BSLogRecord)Marshal.PtrToStructure(new IntPtr(pLogRecord.ToInt64() + (j * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)))), typeof(BSSDK.BSLogRecord));
                    // Only userIDs from 1 to Int32.MaxValue - 1 are kept. Unlike the timer
                    // handler, no event-type or year filter is applied here.
                    if (record.userID > 0 && record.userID < Int32.MaxValue)
                    {
                        DateTime logTime = (new DateTime(1970, 1, 1)).AddSeconds(record.eventTime);

                        // Same daylight-saving shift as the timer handler, decided per record from
                        // its own timestamp.
                        if (AddHoursInDaylightSavings != 0 && TimeZoneInfo.Local.IsDaylightSavingTime(logTime))
                        {
                            logTime = logTime.AddHours(AddHoursInDaylightSavings);
                        }

                        // Positional row: user id as text, three zeros, the adjusted time, "-1"
                        // and tnaEvent.
                        dtGenAttLog.Rows.Add(record.userID.ToString(),
                                             0,
                                             0,
                                             0,
                                             logTime,
                                             "-1",
                                             Convert.ToInt32(record.tnaEvent));
                    }
                }

                Marshal.FreeHGlobal(pLogRecord);

                StartRealTimeReads();

                return dtGenAttLog;
            }
            catch (Exception ex)
            {
                // The catch restarts polling and returns null, so callers must treat null as a
                // failed read.
                StartRealTimeReads();
                LogMessage("Error Getting all movs from dev : " + _name, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.GETTING_ALL_LOG_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        public override bool StartRealTimeReads()
        {
            // With RealTimeMovs false, both timer methods return true without touching the timer,
            // so the log-cache handler never runs.
            if (!RealTimeMovs)
                return true;
            try
            {
                // Only TCP mode drives the timer; in HTTP mode this returns true with nothing
                // started. Starting a timer that is already running keeps it running.
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.TCP)
                {
                    this._realTimeLog.Start();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("StartRealTimeReads: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool StopRealTimeReads()
        {
            if (!RealTimeMovs)
                return true;
            try
            {
                // Stopping an idle timer has no effect, so the paired stop and start calls in
                // other methods can run in any state.
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.TCP)
                {
                    this._realTimeLog.Stop();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogMessage("StopRealTimeReads: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool UnlockDoor(int delay, int doorNumber)
        {
            if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
            {
                if (!this._supremaServer.startServer)
                {
                    this._supremaServer.startService();
                }

                return this._supremaServer.UnlockDoor(this._ip, delay, doorNumber);
            }
            // In TCP mode a delay of 0 or less returns true without any relay call.
            if (delay > 0)
            {
                // A new timer is created per call with an interval of delay milliseconds, and its
                // handler issues the second relay call.
                System.Timers.Timer delayTime = new System.Timers.Timer(delay);
                delayTime.Elapsed += new ElapsedEventHandler(delayTime_Elapsed);
                try
                {
                    // The relay call with a last argument of false runs at once, and the timer
                    // starts only when that call returns 0.
                    if (BSSDK.BS_RelayControlEx(this._handle, 0, 0, false) != 0)
                    {
                        throw new System.Exception();
                    }
                    delayTime.Start();
                    return true;
                }
                catch (Exception ex)
                {
                    LogMessage("UnlockDoor: " + ex.Message, ex);
                    this._lastError = DeviceConnections.DeviceConnection.LastError.UNLOCK_DOOR_IN_SUPREMA_BIOENTRY;
                    this._lastErrorString = GetStringFromLastError();
                    this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                    return false;
                }
            }

            return true;
        }

        //Fecha a porta após o tempo especificado
        private void delayTime_Elapsed(object sender, ElapsedEventArgs e)
        {
            ((System.Timers.Timer)sender).Stop();
            // The timer was stopped just before this call, so with AutoReset left at true the
            // handler still fires only once per UnlockDoor call.
            BSSDK.BS_RelayControlEx(this._handle, 0, 0, true);
        }

        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {
            try
            {
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    // HTTP mode also sends this terminal's serial number to the server.
                    return this._supremaServer.SetTZInfo(this._ip, timeZoneNumber, weekTimeZone, this._serialNumber);
                }

                StopRealTimeReads();
                Thread.Sleep(200);

                // Any existing schedule with this number is deleted first. Its result is
                // overwritten below, so a missing schedule does not stop the update.
                int result = BSSDK.BS_DeleteTimeScheduleEx(this._handle, timeZoneNumber);

                int[] holiday = new int[2];
                BSSDK.BSTimeScheduleEx timeZone = new BSSDK.BSTimeScheduleEx();
                timeZone.holiday = holiday;
                // The name field is 30 bytes. "AccessTZ_" plus an int's text is at most 20 bytes,
                // so the copy always fits; 4 gives "AccessTZ_4" followed by 20 zeros.
                timeZone.name = new byte[30];
                // Nine time codes are allocated, but the loop fills only indexes 0 to 6 from
                // DayOfWeek (Sunday = 0, Saturday = 6), so 7 and 8 stay empty.
                timeZone.timeCode = new BSSDK.BSTimeCodeEx[9];

                byte[] buffer = Encoding.Default.GetBytes(ACCESS_TZ_NAME + "_" + timeZoneNumber.ToString());
                Buffer.BlockCopy(buffer, 0, timeZone.name, 0, buffer.Length);
                timeZone.scheduleID = timeZoneNumber;

                AccessUtils.DayScheduleBlock dayScheduleBlock;


                int weekDay = -1;
                // Keys must be DayOfWeek and values DayScheduleBlockCollection, or the casts throw
                // into the catch. A day absent from the table keeps an unset codeElement array.
                foreach (DayOfWeek day in weekTimeZone.Keys)
                {
                    weekDay = (int)day;

                    AccessUtils.DayScheduleBlockCollection daySchedule = (AccessUtils.DayScheduleBlockCollection)weekTimeZone[day];
                    // A day may hold at most 5 blocks, matching the 5 code elements allocated per
                    // day; a sixth block fails the whole call.
                    if (daySchedule.Count > 5)
                    {
                        throw new System.Exception();
                    }

                    timeZone.timeCode[weekDay].codeElement = new BSSDK.BSTimeCodeElemEx[5];

                    for (int i = 0; i < daySchedule.Count; i++)
                    {
                        dayScheduleBlock = daySchedule[i];
                        // Times are stored as minutes since midnight, so a block from 08:30 to
                        // 17:45 becomes 510 to 1065; seconds are dropped.
                        timeZone.timeCode[weekDay].codeElement[i].startTime = (ushort)((dayScheduleBlock.StartHour.Hour * 60) + dayScheduleBlock.StartHour.Minute);
                        timeZone.timeCode[weekDay].codeElement[i].endTime = (ushort)((dayScheduleBlock.StopHour.Hour * 60) + dayScheduleBlock.StopHour.Minute);

                    }
                }
                IntPtr timeZoneHdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSTimeScheduleEx)));
                Marshal.StructureToPtr(timeZone, timeZoneHdr, true);
                // The schedule is added before the access group, so a group failure below leaves
                // the new schedule on the device.
                result = BSSDK.BS_AddTimeScheduleEx(this._handle, timeZoneHdr);
                Marshal.FreeHGlobal(timeZoneHdr);
                if (result != 0)
                {
                    throw new System.Exception();
                }

                // Criar automaticamente um grupo de acesso contendo la apenas a TZ que esta sendo criada

                ArrayList timeZoneIds = new ArrayList();
                timeZoneIds.Add(timeZoneNumber);
                // The group takes the same number as the schedule. SetGroupTZ restarts the timer
                // when it returns, so the StartRealTimeReads below runs on a timer that may
                // already be running.
                if (!SetGroupTZ(timeZoneNumber, timeZoneIds))
                {
                    throw new System.Exception();
                }

                StartRealTimeReads();
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("SetTZInfo: " + ex.Message, ex);
                StartRealTimeReads();
                this._lastError = DeviceConnections.DeviceConnection.LastError.SETTING_TZ_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }

        }

        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            try
            {
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    return this._supremaServer.SetGroupTZ(this._ip, groupId, timeZoneIds, this._serialNumber);
                }

                StopRealTimeReads();
                Thread.Sleep(200);

                // The old group is deleted first and its result ignored, as SetTZInfo does with
                // schedules.
                int result = BSSDK.BS_DeleteAccessGroupEx(this._handle, groupId);

                // scheduleID has 32 slots, so more than 32 schedule ids fail the call.
                if (timeZoneIds.Count > 32)
                {
                    throw new System.Exception();
                }
                BSSDK.BSAccessGroupEx accessGroup = new BSSDK.BSAccessGroupEx();
                accessGroup.name = new byte[32];
                accessGroup.readerID = new uint[32];
                accessGroup.scheduleID = new int[32];
                accessGroup.reserved = new int[2];
                accessGroup.groupID = groupId;

                // The name is UTF-16, two bytes per character, copied into 32 bytes, so
                // "AccessGroup_" plus the id fits up to 16 characters. Id 1234 fills it exactly,
                // while 10000 needs 34 bytes and makes BlockCopy throw.
                byte[] buffer = Encoding.Unicode.GetBytes(ACCESS_GROUP_NAME + "_" + groupId);
                Buffer.BlockCopy(buffer, 0, accessGroup.name, 0, buffer.Length);
                accessGroup.numOfReader = 1; // Alguma doc fala que tem que ser 0
                // The single reader entry is this terminal's serial number.
                accessGroup.readerID[0] = this._serialNumber;
                for (int i = 0; i < timeZoneIds.Count; i++)
                {
                    // Elements must be boxed ints for the cast; slots past timeZoneIds.Count stay
                    // 0.
                    accessGroup.scheduleID[i] = (int)timeZoneIds[i];
                }


                IntPtr accessGroupHdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSAccessGroupEx)));
                Marshal.StructureToPtr(accessGroup, accessGroupHdr, true);
                result = BSSDK.BS_AddAccessGroupEx(this._handle, accessGroupHdr);
                Marshal.FreeHGlobal(accessGroupHdr);
                if (result != 0)
                {
                    throw new System.Exception();
                }
                StartRealTimeReads();
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("SetGroupTZ: " + ex.Message, ex);
                StartRealTimeReads();
                this._lastError = DeviceConnections.DeviceConnection.LastError.SETTING_TZ_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            try
            {
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    return this._supremaServer.SetUserGroup(this._ip, enrollNumber, idGroup, userGroup);
                }

                StopRealTimeReads();
                Thread.Sleep(200);

                // The user's header and up to five template blocks are read back, the mask is
                // replaced and both are enrolled again. This keeps existing templates, and a
                // failed read throws before anything is written.
                byte[] templates = new byte[TEMPLATE_SIZE * 2 * 5];

                IntPtr getUserHeader = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
                int result = BSSDK.BS_GetUserBEPlus(this._handle, (uint)enrollNumber, getUserHeader, templates);
                if (result != 0)
                {
                    Marshal.FreeHGlobal(getUserHeader);
                    throw new System.Exception();
                }
                BSSDK.BEUserHdr userHdr = (BSSDK.BEUserHdr)Marshal.PtrToStructure(getUserHeader, typeof(BSSDK.BEUserHdr));

                // Same mask rule as PerformSetUserInfo: userGroup 7 gives 0xFFFFFF07.
                userHdr.accessGroupMask = 0xFFFFFF00 + (uint)userGroup;

                Marshal.FreeHGlobal(getUserHeader);

                IntPtr sendUserHeader = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSUserHdrEx)));
                Marshal.StructureToPtr(userHdr, sendUserHeader, true);

                result = BSSDK.BS_EnrollUserBEPlus(this._handle, sendUserHeader, templates);
                Marshal.FreeHGlobal(sendUserHeader);

                if (result != 0)
                {
                    throw new System.Exception();
                }

                StartRealTimeReads();

                return true;
            }
            catch (Exception ex)
            {
                LogMessage("SetUserGroup: " + ex.Message, ex);
                StartRealTimeReads();
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool ReadCard()
        {
            try
            {

                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    // The server answers "-1" or "cardId;customId". With fewer than two parts the
                    // method returns false without an event, and non-numeric parts throw into the
                    // catch.
                    string resp = this._supremaServer.ReadCard(this._ip);

                    if (resp != "-1")
                    {
                        string[] spl = resp.Split(';');
                        if (spl.Length > 1)
                        {
                            uint cardId = Convert.ToUInt32(spl[0]);
                            int customId = Convert.ToInt32(spl[1]);

                            this.RFIDCardVerify(this, new RFIDCardVerifyEventArgs(this._idDevice, this._name, this._ip, cardId, Convert.ToUInt32(customId)));
                            return true;
                        }
                    }


                    return false;
                }

                StopRealTimeReads();

                uint cardID = 0;
                int cardFormat = 0;

                // BS_ReadCardIDEx returns the card id and a card format. The format is raised in
                // the slot where the HTTP path passes the custom id.
                int result = BSSDK.BS_ReadCardIDEx(this._handle, ref cardID, ref cardFormat);
                if (result != 0)
                {
                    throw new System.Exception("Error BSSDK.BS_ReadCardIDEx : " + result);
                }

                this.RFIDCardVerify(this, new RFIDCardVerifyEventArgs(this._idDevice, this._name, this._ip, cardID, Convert.ToUInt32(cardFormat)));

                StartRealTimeReads();
                return true;
            }
            catch (Exception ex)
            {
                // In HTTP mode StartRealTimeReads does nothing, so calling it from this shared
                // catch has no effect there.
                StartRealTimeReads();
                LogMessage("Read card error!!", ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.READ_CARD_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override string ReadCardWithReturn()
        {
            try
            {

                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }


                    return this._supremaServer.ReadCard(this._ip);
                }

                StopRealTimeReads();

                uint cardID = 0;
                int cardFormat = 0;

                int result = BSSDK.BS_ReadCardIDEx(this._handle, ref cardID, ref cardFormat);
                if (result != 0)
                {
                    throw new System.Exception("Error BSSDK.BS_ReadCardIDEx : " + result);
                }



                StartRealTimeReads();

                // Builds the same "cardId;format" shape the HTTP server returns; 123456 and 1 give
                // "123456;1". Failures return an empty string rather than "-1".
                return cardID + ";" + cardFormat;
            }
            catch (Exception ex)
            {
                StartRealTimeReads();
                LogMessage("Read card error!!", ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.READ_CARD_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override string ReadFingerPrint()
        {
            try
            {
                throw new System.Exception();

            }
            catch (Exception ex)
            {
                LogMessage("ReadFingerPrint: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.CONNECTING_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        public override DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {
                throw new System.Exception();
            }
            catch
            {
                this._lastError = DeviceConnections.DeviceConnection.LastError.CONNECTING_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, System.DateTime.Now, _lastErrorString));
                // Returns an empty DataTable rather than null after raising the error event.
                return new System.Data.DataTable();
            }
        }

        public override bool SwitchRelay(string idDevice, int doorNumber, bool activate)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("SwitchRelay: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("SetAccessPeriodOfTime: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool Beep(int delayMS)
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("Beep: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool PlaySound(int index)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("PlaySound: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool ClearLCD()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("ClearLCD: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool WriteToLCD(int row, int col, string text)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("WriteToLCD: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override string ProductCode()
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("ProductCode: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {
            if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
            {
                if (!this._supremaServer.startServer)
                {
                    this._supremaServer.startService();
                }

                return this._supremaServer.DeleteEnrollData(this._ip, dwEnrollnumber, dwBackupNumber);
            }

            int result = BSSDK.BS_DeleteUser(this._handle, Convert.ToUInt32(dwEnrollnumber));
            if (result == 0 || result == BSSDK.BS_ERR_NOT_FOUND) // -306 = nao existe: Isso acontece para TA's ja desatualizados, como o dispositivo nao esta mais na base de dados do server isto fica "infinito"
                return true;

            // This error path raises a fixed message and sets neither _lastError nor
            // _lastErrorString, unlike most methods here.
            this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, System.DateTime.Now, "Nao foi possivel apagar o utilizador " + dwEnrollnumber));
            return false;
        }

        public override int GetDeviceStatus(int dwInfo)
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("GetDeviceStatus: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }

        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("GetEnrollDataStr: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            return true;
        }

        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            return true;
        }


        public override bool StartIdentifyMode()
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("StartIdentifyMode: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }



        public override bool StartEnroll(int userId, int fingerID)
        {
            try
            {

                // The field is reset to 768 zero bytes before the mode check. A TCP scan failure
                // therefore leaves it zeroed or only partly filled with the first scan.
                _templateFinal = new byte[TEMPLATE_SIZE * 2];
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    // In HTTP mode the server's template replaces the array and is raised through
                    // EnrollFingerUSB unchanged.
                    this._templateFinal = this._supremaServer.StartEnroll(this._ip, userId, fingerID);
                    this.EnrollFingerUSB(this, new DeviceConnections.EnrollFingerUSBEventArgs(_idDevice, _name, System.DateTime.Now, this._templateFinal));
                    return true;
                }


                byte[] curTemplate = new byte[TEMPLATE_SIZE];

                int ret = 0;

                for (int i = 0; i < NUMBER_OF_SCANS; i++)
                {

                    ret = BSSDK.BS_ScanTemplate(this._handle, curTemplate);

                    if (ret != 0)
                    {
                        LogMessage("Suprema BioEntry, read fingerprint error, result: " + ret);
                        // A scan failure logs and returns false without setting _lastError or
                        // raising the error event.
                        return false;
                    }

                    // Each 384-byte scan is copied to offset i * 384. Scan 0 fills bytes 0..383
                    // and scan 1 fills 384..767, giving one 768-byte finger block.
                    Buffer.BlockCopy(curTemplate, 0, _templateFinal, i * TEMPLATE_SIZE, TEMPLATE_SIZE);
                }


                this.EnrollFingerUSB(this, new DeviceConnections.EnrollFingerUSBEventArgs(_idDevice, _name, System.DateTime.Now, _templateFinal));
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("Suprema BionEntry:  StartEnroll  ", ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.READ_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    // HTTP mode returns the server's template without raising EnrollFingerUSB.
                    this._templateFinal = this._supremaServer.StartEnroll(this._ip, userId, fingerID);
                    return this._templateFinal;
                }

                byte[] curTemplate = new byte[TEMPLATE_SIZE];

                // Sized TEMPLATE_SIZE * NUMBER_OF_SCANS = 768 bytes, the same layout StartEnroll
                // builds. Null is returned if either scan fails.
                _templateFinal = new byte[TEMPLATE_SIZE * NUMBER_OF_SCANS];


                int ret = 0;

                for (int i = 0; i < NUMBER_OF_SCANS; i++)
                {

                    ret = BSSDK.BS_ScanTemplate(this._handle, curTemplate);

                    if (ret != 0)
                    {
                        LogMessage("Suprema BioLite, read fingerprint error, result: " + ret);
                        return null;
                    }

                    Buffer.BlockCopy(curTemplate, 0, _templateFinal, i * TEMPLATE_SIZE, TEMPLATE_SIZE);
                }

                return _templateFinal;
            }
            catch (Exception ex)
            {
                LogMessage("Suprema Biolite:  StartEnroll  ", ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.READ_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
        {
            try
            {
                byte[] curTemplate = new byte[TEMPLATE_SIZE];

                // This local variable hides the _templateFinal field, so the field keeps the bytes
                // of the last StartEnroll call. Both scans always go through BSSDK on _handle,
                // with no HTTP branch.
                byte[] _templateFinal = new byte[TEMPLATE_SIZE * NUMBER_OF_SCANS];
                int ret = 0;

                for (int i = 0; i < NUMBER_OF_SCANS; i++)
                {
                    ret = BSSDK.BS_ScanTemplate(this._handle, curTemplate);

                    if (ret != 0)
                    {
                        LogMessage("Suprema Biolite, read fingerprint error, result: " + ret);
                        return false;
                    }

                    Buffer.BlockCopy(curTemplate, 0, _templateFinal, i * TEMPLATE_SIZE, TEMPLATE_SIZE);
                }

                this.EnrollFingerUSB(this, new DeviceConnections.EnrollFingerUSBEventArgs(_idDevice, _name, System.DateTime.Now, _templateFinal));
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("SetEnrollData: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            return false;
        }

        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("SetFace: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool Restart()
        {
            try
            {
                // Suprema Http
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    return this._supremaServer.Restart(this._ip);
                }

                // BS_Reset is sent over the open handle; _connected and the timer are left as they
                // are.
                int result = BSSDK.BS_Reset(this._handle);
                if (result != 0)
                {
                    throw new System.Exception();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("Restart: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.CLEARING_LOG_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override void SetCardNumber(int index, uint cardNumber)
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("SetCarNumber: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }

        }

        public override bool RefreshData()
        {
            return false;
        }

        public override bool ReleaseMovimentsOnBuffer()
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("ReleaseMovimentsOnBuffer: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool RemoveIDFromHashTable(string key)
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("RemoveIDFromHashTable: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool CancelOperation()
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("CancelOperation: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.CANCEL_OPERATION_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool ClearAdministrators()
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("ClearAdministrators: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override int GetDeviceInfo(int dwInfo)
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("GetDeviceInfo: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }

        }

        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("SetUserTZ: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool EnableUser(int enrollNumber, bool enable)
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("EnableUser: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override DataTable GetNewRecords()
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("GetNewRecords: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            }

        }

        public override bool Restart(string idDevice)
        {
            try
            {
                // Suprema Http
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    return this._supremaServer.Restart(this._ip);
                }

                // Behaves like the parameterless Restart, in both modes.
                int result = BSSDK.BS_Reset(this._handle);
                if (result != 0)
                {
                    throw new System.Exception();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("Restart: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.CLEARING_LOG_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing)
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("UnlockDoor: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("SetTimeZone: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
        {
            try
            {
                throw new System.Exception();
            }
            catch (Exception ex)
            {
                LogMessage("SetUserAuthorize: " + ex.Message, ex);
                this._lastError = DeviceConnections.DeviceConnection.LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.CONNECTING_IN_SUPREMA_BIOENTRY;
                this._lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }
            return false;
        }

        public override bool CheckConnection()
        {
            if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
            {
                if (!this._supremaServer.startServer)
                {
                    this._supremaServer.startService();
                }

                return this._supremaServer.checkConnect(this._ip);
            }

            int lastEventID = 0;
            // A successful BS_GetTime is the liveness test, and the time written into lastEventID
            // is discarded.
            int result = BSSDK.BS_GetTime(this._handle, ref lastEventID);
            if (result == 0)
            {
                return true;
            }

            return false;
        }

        public override string ReadTag()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.COMMUNICATION_ERROR;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override bool WriteTag(string tagNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }

        }

        public override string ReadSystemInfo()
        {
            try
            {
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    return this._supremaServer.ReadSystemInfo(this._ip);
                }
                // TCP mode returns an empty string without any device call.
                return "";
            }
            catch
            {
                this._lastError = LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override string ReadConfig()
        {
            try
            {
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    return this._supremaServer.ReadConfig(this._ip);
                }
                // As with ReadSystemInfo, TCP mode returns an empty string without any device
                // call.
                return "";
            }
            catch
            {
                this._lastError = LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            try
            {
                if (this._supremaMode == (int)DeviceConnections.DeviceConnection.SupremaMode.HTTP)
                {
                    if (!this._supremaServer.startServer)
                    {
                        this._supremaServer.startService();
                    }

                    return this._supremaServer.SetConfigurations(this._ip, dhcp, useServer, syncTime, ipAddress, gateway, subnetMask, serverIP, port);
                }
                // TCP mode reports success without changing the device's settings.
                return true;
            }
            catch
            {
                this._lastError = LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool deleteInbioMultiCard(string index, string group)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            strResult = "";

            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.COMMUNICATION_ERROR;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool SendInbioInformation()
        {
            return true;
        }

        public override string ScreenShot(string path)
        {
            return "";
        }

        public override bool SendTextLedPanel(int window, string text, string color, int font)
        {
            return true;
        }

        public override bool SendStaticTextLedPanel(int window, string text, string color, int font, int width, int height)
        {
            return true;
        }

        public override bool SendPictureLedPanel(int window, int width, int height, string picture)
        {
            return true;
        }

        public override bool SupremaRemoveDoor()
        {
            return true;
        }

        public override bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType)
        {
            return true;
        }

        public override bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout)
        {
            return true;
        }

        public override bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency,  bool secureTamper)
        {
            return true;
        }

		public override bool ClearCountPeople()
        {
            // As with the panel, door and configuration overrides just above, success is reported
            // without any device call.
            return true;
        }
    }

}
