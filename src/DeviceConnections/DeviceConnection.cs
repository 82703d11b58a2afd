/*
 * Lays the shared ground for reader connectors: nested enums for device type, Suprema mode and
 * failure causes, protected state that a subclass fills and reads, delegate notifications for the
 * host, and abstract operations. The constructor stores the identity, address, serial number, the
 * mode as an int and the server, and it seeds three public settings. _lastError holds a failure
 * cause, and GetStringFromLastError turns it into the Portuguese texts that the tests read back
 * from ErrorConnectingDevice. LogMessage writes timestamped lines to the trace. Most operations
 * return a bool for success.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;

namespace DeviceConnections
{
    // The host's base class for every reader: what it keeps, its notifications and the operations each connector overrides.
    public abstract class DeviceConnection
    {
        /// <summary>
        /// Both device-type enums have only SUPREMABIOLITE, value 0, which is also what
        /// _timeTrackDeviceType and _deviceType hold until something assigns them.
        /// </summary>
        public enum TimeTrackDevicesType
        {
            SUPREMABIOLITE
        }

        public enum DevicesType
        {
            SUPREMABIOLITE
        }

        /// <summary>
        /// Kept as a plain int in _supremaMode, and callers pass (int)mode, so TCP arrives as 0 and
        /// HTTP as 1. Reordering the members changes what stored values mean.
        /// </summary>
        public enum SupremaMode
        {
            TCP,
            HTTP
        }

        public enum LastError
        {
            /// <summary>
            /// Value 0, and so the default of _lastError: until another cause is set,
            /// GetStringFromLastError falls to its default branch and gives "Erro indefinido".
            /// </summary>
            UNDEFINED_ERROR,
            COMMUNICATION_ERROR,
            CONNECTING_IN_SUPREMA_BIOENTRY,
            ENABLING_DEVICE_IN_SUPREMA_BIOENTRY,
            CLEARING_LOG_IN_SUPREMA_BIOENTRY,
            CLEARING_DATA_IN_SUPREMA_BIOENTRY,
            SETING_TIME_IN_SUPREMA_BIOENTRY,
            SETTING_USER_INFO_IN_SUPREMA_BIOENTRY,
            GETTING_USER_INFO_IN_SUPREMA_BIOENTRY,
            BUILD_ALLUERINFO_TABLE_IN_SUPREMA_BIOENTRY,
            GETTING_FIRMWARE_IN_SUPREMA,
            GETTING_ALL_LOG_IN_SUPREMA_BIOENTRY,
            UNLOCK_DOOR_IN_SUPREMA_BIOENTRY,
            SETTING_TZ_IN_SUPREMA_BIOENTRY,
            READ_CARD_ERROR,
            READ_IN_SUPREMA_BIOENTRY,
            CANCEL_OPERATION_IN_SUPREMA_BIOENTRY
        }

        /// <summary>
        /// The id that ConnectedDevice and DisconnectedDevice pass along; the tests build with "7"
        /// and see "connected 7".
        /// </summary>
        protected string _idDevice;
        protected string _name;
        protected string _ip;
        protected int _port;
        /// <summary>
        /// The tests pass 1 here and find reader ID 1 in the access group that SetTZInfo writes.
        /// </summary>
        protected uint _serialNumber;
        protected int _supremaMode;
        /// <summary>
        /// The HTTP-mode tests expect users to be kept by this server and not on the reader itself.
        /// </summary>
        protected SupremaServer.SupremaServer _supremaServer;
        protected bool _connected;
        /// <summary>
        /// _lastError and _lastErrorString are for subclasses to record the latest failure;
        /// GetStringFromLastError reads only _lastError.
        /// </summary>
        protected LastError _lastError;
        protected string _lastErrorString;
        protected bool _supremaInitSDK;
        protected TimeTrackDevicesType _timeTrackDeviceType;
        protected DevicesType _deviceType;

        /// <summary>
        /// These are public delegate fields, not events, and each starts with an empty delegate.
        /// Raising one with no subscribers does nothing instead of throwing NullReferenceException,
        /// and += adds a handler after the empty one. Assigning with = replaces every handler
        /// already attached, from inside or outside the class.
        /// </summary>
        public EventHandler<DeviceConnVerifyEventArgs> UserVerify = delegate { };
        /// <summary>
        /// ConnectedDevice and DisconnectedDevice pass the device id as their argument.
        /// </summary>
        public EventHandler<string> ConnectedDevice = delegate { };
        public EventHandler<string> DisconnectedDevice = delegate { };
        public EventHandler<DeviceConnErrorEventArgs> ErrorConnectingDevice = delegate { };
        public EventHandler<RFIDCardVerifyEventArgs> RFIDCardVerify = delegate { };
        public EventHandler<EnrollFingerUSBEventArgs> EnrollFingerUSB = delegate { };

        /// <summary>
        /// Protected: only a concrete connector builds one, passing its arguments on through
        /// base(...), with the mode already cast to int.
        /// </summary>
        protected DeviceConnection(string idDevice,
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
        {
            _idDevice = idDevice;
            _name = name;
            _ip = ip;
            _port = port;
            _serialNumber = serialNumber;
            _supremaMode = supremaMode;
            _supremaServer = supremaServer;
            AddHoursInDaylightSavings = addHoursInDaylightSavings;
            ValueAddInSummerTime = valueAddInSummerTime;
            // The tests pass true for realTimeMovs to have verifications reported through
            // UserVerify after connecting, with no call to StartRealTimeReads.
            RealTimeMovs = realTimeMovs;
        }

        public int AddHoursInDaylightSavings { get; set; }

        public int ValueAddInSummerTime { get; set; }

        public bool RealTimeMovs { get; set; }

        /// <summary>
        /// Maps the stored _lastError, not an argument, so a caller sets _lastError first and reads
        /// the text after. Every member except UNDEFINED_ERROR has its own case. The tests expect
        /// several of these exact strings, so rewording one breaks them.
        /// </summary>
        protected string GetStringFromLastError()
        {
            switch (_lastError)
            {
                case LastError.COMMUNICATION_ERROR:
                    return "Erro de comunicacao com o terminal";
                case LastError.CONNECTING_IN_SUPREMA_BIOENTRY:
                    return "Nao foi possivel ligar ao terminal Suprema";
                case LastError.ENABLING_DEVICE_IN_SUPREMA_BIOENTRY:
                    return "Nao foi possivel ativar o terminal Suprema";
                case LastError.CLEARING_LOG_IN_SUPREMA_BIOENTRY:
                    return "Nao foi possivel apagar os registos do terminal Suprema";
                case LastError.CLEARING_DATA_IN_SUPREMA_BIOENTRY:
                    return "Nao foi possivel apagar os dados do terminal Suprema";
                case LastError.SETING_TIME_IN_SUPREMA_BIOENTRY:
                    return "Nao foi possivel acertar a hora do terminal Suprema";
                case LastError.SETTING_USER_INFO_IN_SUPREMA_BIOENTRY:
                    return "Nao foi possivel enviar o utilizador para o terminal Suprema";
                case LastError.GETTING_USER_INFO_IN_SUPREMA_BIOENTRY:
                    return "Nao foi possivel ler o utilizador do terminal Suprema";
                case LastError.BUILD_ALLUERINFO_TABLE_IN_SUPREMA_BIOENTRY:
                    return "Nao foi possivel ler os utilizadores do terminal Suprema";
                case LastError.GETTING_FIRMWARE_IN_SUPREMA:
                    return "Nao foi possivel ler a versao de firmware do terminal Suprema";
                case LastError.GETTING_ALL_LOG_IN_SUPREMA_BIOENTRY:
                    return "Nao foi possivel ler os registos do terminal Suprema";
                case LastError.UNLOCK_DOOR_IN_SUPREMA_BIOENTRY:
                    return "Nao foi possivel abrir a porta do terminal Suprema";
                case LastError.SETTING_TZ_IN_SUPREMA_BIOENTRY:
                    return "Nao foi possivel enviar os horarios para o terminal Suprema";
                case LastError.READ_CARD_ERROR:
                    return "Nao foi possivel ler o cartao";
                case LastError.READ_IN_SUPREMA_BIOENTRY:
                    return "Nao foi possivel ler a impressao digital no terminal Suprema";
                case LastError.CANCEL_OPERATION_IN_SUPREMA_BIOENTRY:
                    return "Nao foi possivel cancelar a operacao no terminal Suprema";
                // Also reached by any int cast to LastError that names no member.
                default:
                    return "Erro indefinido";
            }
        }

        /// <summary>
        /// Prefixes local time in 24-hour form down to milliseconds and hands the line to
        /// Trace.WriteLine, so it goes to whatever trace listeners the process has.
        /// </summary>
        protected void LogMessage(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
        }

        /// <summary>
        /// Adds only ex.Message in parentheses, dropping the stack trace and inner exceptions; a
        /// null ex throws NullReferenceException.
        /// </summary>
        protected void LogMessage(string message, Exception ex)
        {
            LogMessage(message + " (" + ex.Message + ")");
        }

        /// <summary>
        /// The connector's tests expect ConnectEthernet to raise ConnectedDevice on success and
        /// ErrorConnectingDevice on failure, and Disconnect to raise DisconnectedDevice.
        /// </summary>
        public abstract bool InitSDK();
        public abstract bool ConnectEthernet();
        public abstract bool ConnectCOM();
        public abstract bool Disconnect();
        public abstract bool EnableDevice(bool enable);
        public abstract bool ClearLog(bool byPeriod, System.DateTime startDate, System.DateTime endDate);
        public abstract bool ClearAllData();
        public abstract bool SetDeviceTime(int timeZoneGMT);
        /// <summary>
        /// Three overloads. An int literal card number picks one of the two uint forms, which
        /// differ by the scheduleGroup argument, and the string-card form takes faces as a
        /// DataTable instead of bytes. A null last argument still resolves, by argument count and
        /// card type.
        /// </summary>
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces);
        /// <summary>
        /// The tests read its rows by the column names of AccessUtils.GenerateUserInformationTable
        /// and expect null for an unknown enroll number.
        /// </summary>
        public abstract DataTable GetUserInfo(int dwEnrollNumber);
        public abstract DataTable GetAllUserInfo();
        public abstract DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm);
        public abstract string FirmwareVersion();
        public abstract DataTable GetGeneralLogData(bool byPeriod, System.DateTime startDate, System.DateTime endDate);
        public abstract bool StartRealTimeReads();
        public abstract bool StopRealTimeReads();
        public abstract bool UnlockDoor(int delay, int doorNumber);
        public abstract bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone);
        public abstract bool SetGroupTZ(int groupId, ArrayList timeZoneIds);
        public abstract bool SetUserGroup(int enrollNumber, string idGroup, int userGroup);
        /// <summary>
        /// ReadCard reports through RFIDCardVerify, while ReadCardWithReturn gives the card as text
        /// instead; the tests expect an empty string when no card is read.
        /// </summary>
        public abstract bool ReadCard();
        public abstract string ReadCardWithReturn();
        public abstract string ReadFingerPrint();
        public abstract DataTable ReadFingerPrintZKUSBv10();
        public abstract bool SwitchRelay(string idDevice, int doorNumber, bool activate);
        public abstract bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3);
        public abstract bool Beep(int delayMS);
        public abstract bool PlaySound(int index);
        public abstract bool ClearLCD();
        public abstract bool WriteToLCD(int row, int col, string text);
        public abstract string ProductCode();
        public abstract bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber);
        public abstract int GetDeviceStatus(int dwInfo);
        public abstract DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime);
        public abstract bool StartIdentifyMode();
        public abstract bool StartEnroll(int userId, int fingerID);
        public abstract byte[] StartEnrollWithReturn(int userId, int fingerID);
        /// <summary>
        /// Three SetEnrollData overloads: the later ones add the raw template bytes and then a
        /// fingerprint version.
        /// </summary>
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes);
        public abstract bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length);
        /// <summary>
        /// Restart and UnlockDoor each have a second overload further down that takes a device id.
        /// </summary>
        public abstract bool Restart();
        public abstract void SetCardNumber(int index, uint cardNumber);
        public abstract bool RefreshData();
        public abstract bool ReleaseMovimentsOnBuffer();
        public abstract bool RemoveIDFromHashTable(string key);
        public abstract bool CancelOperation();
        public abstract bool ClearAdministrators();
        public abstract int GetDeviceInfo(int dwInfo);
        public abstract bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds);
        public abstract bool EnableUser(int enrollNumber, bool enable);
        /// <summary>
        /// The tests expect the same rows and layout here as from GetGeneralLogData.
        /// </summary>
        public abstract DataTable GetNewRecords();
        public abstract bool Restart(string idDevice);
        public abstract bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing);
        public abstract bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3);
        public abstract bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint);
        public abstract bool CheckConnection();
        public abstract string ReadTag();
        public abstract bool WriteTag(string tagNumber);
        public abstract string ReadSystemInfo();
        public abstract string ReadConfig();
        public abstract bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port);
        public abstract bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5);
        public abstract bool deleteInbioMultiCard(string index, string group);
        public abstract bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template);
        /// <summary>
        /// strResult is an out parameter, so every override must assign it before returning, even
        /// on failure.
        /// </summary>
        public abstract bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult);
        public abstract bool SendInbioInformation();
        public abstract string ScreenShot(string path);
        public abstract bool SendTextLedPanel(int window, string text, string color, int font);
        public abstract bool SendStaticTextLedPanel(int window, string text, string color, int font, int width, int height);
        public abstract bool SendPictureLedPanel(int window, int width, int height, string picture);
        public abstract bool SupremaRemoveDoor();
        public abstract bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType);
        public abstract bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout);
        public abstract bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency,  bool secureTamper);
        public abstract bool ClearCountPeople();
    }
}
