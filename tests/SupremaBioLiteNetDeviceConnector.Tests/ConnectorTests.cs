/*
 * Drives the Suprema connector against a simulated BSSDK reader and checks both what the host
 * sees, through return values and the notifications gathered in the lists, and what ends up on
 * that reader. Each test starts from fresh lists and a freshly registered reader. The assembly
 * attribute stops tests from running in parallel because all of them use the same address and
 * port. Most tests use TCP mode. The HTTP-mode tests expect users to be kept by the connector's
 * SupremaServer and the other operations to reach the same reader through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using AccessUtils;
using DeviceConnections;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupremaBioLiteNetDeviceConnector.Tests
{
    // Each test puts a new simulated reader at 127.0.0.1 and drives the connector as the host does.
    public class ConnectorTests
    {
        /// <summary>
        /// Connect uses this port; Port + 1 has no reader, so a connection there must fail.
        /// </summary>
        private const string Ip = "127.0.0.1";
        private const int Port = 1471;
        /// <summary>
        /// Runs once per test, since xUnit builds a new instance for each; the firmware text
        /// "1.2.3" is what the firmware checks expect back.
        /// </summary>
        private readonly BSSDK.Reader _reader = BSSDK.PutReader(Ip, Port, "1.2.3");
        private readonly List<string> _notices = new List<string>();
        private readonly List<string> _errors = new List<string>();
        /// <summary>
        /// UserVerify's handler adds under a lock on this list because real-time reports arrive
        /// while the test thread polls it through WaitFor.
        /// </summary>
        private readonly List<DeviceConnVerifyEventArgs> _verified = new List<DeviceConnVerifyEventArgs>();
        private RFIDCardVerifyEventArgs _card;
        private EnrollFingerUSBEventArgs _enrolled;

        /// <summary>
        /// Every connector gets id "7", serial number 1 and its own new SupremaServer, so HTTP-mode
        /// state never carries from one connector to another. The last argument becomes
        /// RealTimeMovs, and the handlers turn each notification into an entry the tests assert on.
        /// </summary>
        private SupremaBioLiteNetDeviceConnector Create(DeviceConnection.SupremaMode mode, int port = Port, bool realTime = false, string ip = Ip)
        {
            SupremaBioLiteNetDeviceConnector connector = new SupremaBioLiteNetDeviceConnector("7", "Entrada", "Portaria", 1, ip, port, 100, (int)mode, new SupremaServer.SupremaServer(),
                true, true, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, realTime);
            connector.ConnectedDevice += (sender, id) => _notices.Add("connected " + id);
            connector.DisconnectedDevice += (sender, id) => _notices.Add("disconnected " + id);
            connector.ErrorConnectingDevice += (sender, e) => _errors.Add(e.Message);
            connector.UserVerify += (sender, e) => { lock (_verified) _verified.Add(e); };
            connector.RFIDCardVerify += (sender, e) => _card = e;
            connector.EnrollFingerUSB += (sender, e) => _enrolled = e;
            return connector;
        }

        /// <summary>
        /// A second Connect() in a test builds a second connector on the same reader, which the
        /// restart tests use to knock out the first.
        /// </summary>
        private SupremaBioLiteNetDeviceConnector Connect(DeviceConnection.SupremaMode mode = DeviceConnection.SupremaMode.TCP, bool realTime = false)
        {
            SupremaBioLiteNetDeviceConnector connector = Create(mode, Port, realTime);
            Assert.True(connector.ConnectEthernet());
            return connector;
        }

        /// <summary>
        /// Returns fingers × 768 bytes, one 768-byte template per finger. The i / 768 term makes
        /// fingers differ: byte 0 is 0, byte 1 is 7, and byte 768 is (5376 + 1) mod 256 = 1.
        /// </summary>
        private static byte[] Templates(int fingers)
        {
            return Enumerable.Range(0, fingers * 768).Select(i => (byte)(i * 7 + i / 768)).ToArray();
        }

        /// <summary>
        /// Fills only Monday, with block i running from 8 + i o'clock to half past. Two blocks give
        /// 8:00–8:30 and 9:00–9:30, which the schedule test reads as minutes 480, 510, 540 and 570.
        /// </summary>
        private static Hashtable Week(int blocks)
        {
            DayScheduleBlockCollection day = new DayScheduleBlockCollection();
            for (int i = 0; i < blocks; i++)
                day.Add(new DayScheduleBlock { StartHour = new DateTime(1, 1, 1, 8 + i, 0, 0), StopHour = new DateTime(1, 1, 1, 8 + i, 30, 0) });
            return new Hashtable { { DayOfWeek.Monday, day } };
        }

        /// <summary>
        /// Polls up to 50 times at 100 ms, about five seconds, and returns without failing on
        /// timeout, so the caller's next assertion decides.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
        }

        [Fact]
        public void ConnectCheckAndDisconnect()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            Assert.True(connector.CheckConnection());
            Assert.True(connector.Disconnect());
            Assert.False(connector.CheckConnection());
            Assert.Equal(new[] { "connected 7", "disconnected 7" }, _notices);
            Assert.Empty(_errors);
        }

        [Fact]
        public void ConnectWithNoReaderAtTheAddressFails()
        {
            // No reader listens at Port + 1, so only the connecting error may appear.
            Assert.False(Create(DeviceConnection.SupremaMode.TCP, Port + 1).ConnectEthernet());
            Assert.Empty(_notices);
            Assert.Equal(new[] { "Nao foi possivel ligar ao terminal Suprema" }, _errors);
        }

        [Fact]
        public void SetDeviceTimeSetsTheReaderClockWithTheOffset()
        {
            Assert.True(Connect().SetDeviceTime(2));
            // The reader clock counts seconds from the Unix epoch; SetDeviceTime(2) must set it
            // two hours ahead of local time, within five seconds either way.
            Assert.InRange(_reader.Clock - (DateTime.Now.AddHours(2) - new DateTime(1970, 1, 1)).TotalSeconds, -5, 5);
        }

        [Fact]
        public void SendUserStoresHeaderTemplatesAndFingerChecksums()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            byte[] templates = Templates(2);
            // This call passes schedule group 4; the next one has no group argument and uses the
            // ten-argument overload.
            Assert.True(connector.SetCompleteUserInfo(7, "Ana", 4321, false, 1, 555, 2, templates, 3, 4, null));
            Assert.True(connector.SetCompleteUserInfo(8, "Rui", 99, true, 0, 556, 0, new byte[0], 300, null));

            BSSDK.BEUserHdr header = _reader.Users[7].Header;
            Assert.Equal("4321", Encoding.UTF8.GetString(header.password).TrimEnd('\0'));
            // Expected mapping: privilege 1 gives admin level 240 and privilege 0 gives 241,
            // enabled false gives disabled 1, and group 4 lands in the low byte of a mask whose
            // other bytes are 0xFF.
            Assert.Equal(new object[] { 240, 1, 555u, 3, 0xFFFFFF04u }, new object[] { (int)header.adminLevel, (int)header.disabled, header.cardID, (int)header.cardCustomID, header.accessGroupMask });
            Assert.Equal(templates, _reader.Users[7].Templates);
            // Each finger's checksum is the plain sum of its 768 bytes, cast to ushort so it wraps
            // at 65536.
            for (int i = 0; i < 2; i++)
                Assert.Equal((ushort)templates.Skip(i * 768).Take(768).Sum(b => b), header.fingerChecksum[i]);

            BSSDK.BEUserHdr other = _reader.Users[8].Header;
            // A user sent without a group keeps the all-ones mask, and a custom ID of 300 is
            // expected to be stored as 1.
            Assert.Equal(new object[] { 241, 0, 1, 0xFFFFFFFFu }, new object[] { (int)other.adminLevel, (int)other.disabled, (int)other.cardCustomID, other.accessGroupMask });
        }

        [Fact]
        public void GetUserInfoReadsOneUserAndReportsAnUnknownOne()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            connector.SetCompleteUserInfo(7, "Ana", 4321, false, 1, 555, 2, Templates(2), 3, null);

            DataRow row = connector.GetUserInfo(7).Rows[0];
            // Password and card number come back as strings; enroll number, privilege and custom
            // ID come back as ints.
            Assert.Equal(new object[] { 7, "4321", 1, false, "555", 3 },
                new[] { row["EnrollNumber"], row["Password"], row["Privilege"], row["Enabled"], row["CardNumber"], row["CardCustomID"] });
            Assert.Equal(Templates(2).Take(768), (byte[])((DataTable)row["FingerPrints"]).Rows[0]["TemplateBytes"]);

            // An unknown enroll number gives null rather than an empty table, with one user-read
            // error.
            Assert.Null(connector.GetUserInfo(9));
            Assert.Equal(new[] { "Nao foi possivel ler o utilizador do terminal Suprema" }, _errors);
        }

        [Fact]
        public void GetAllUserInfoReadsEveryUserWithFingerprints()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            connector.SetCompleteUserInfo(7, "Ana", 4321, true, 1, 555, 2, Templates(2), 3, null);
            connector.SetCompleteUserInfo(8, "Rui", 99, false, 0, 556, 0, new byte[0], 1, null);

            foreach (DataTable users in new[] { connector.GetAllUserInfo(), connector.GetAllUserInfo(true, false, false) })
            {
                // Both overloads must give the same fields for users 7 then 8, and the first
                // user's second finger is bytes 768 to 1535.
                Assert.Equal(new object[] { 7, "4321", 1, true, 8, "99", 0, false },
                    users.Rows.Cast<DataRow>().SelectMany(r => new[] { r["EnrollNumber"], r["Password"], r["Privilege"], r["Enabled"] }));
                DataTable fingers = (DataTable)users.Rows[0]["FingerPrints"];
                Assert.Equal(Templates(2).Skip(768), (byte[])fingers.Rows[1]["TemplateBytes"]);
            }
        }

        [Fact]
        public void DeleteEnrollDataRemovesTheUserAndCountsAnUnknownOneDeleted()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            connector.SetCompleteUserInfo(7, "Ana", 4321, true, 0, 555, 0, new byte[0], 1, null);
            Assert.True(connector.DeleteEnrollData(7, 0));
            Assert.Empty(_reader.Users);
            // Deleting the now-absent user still succeeds and raises no error.
            Assert.True(connector.DeleteEnrollData(7, 0));
            Assert.Empty(_errors);
        }

        [Fact]
        public void SetUserGroupKeepsTheUsersTemplates()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            connector.SetCompleteUserInfo(7, "Ana", 4321, true, 0, 555, 1, Templates(1), 1, null);
            Assert.True(connector.SetUserGroup(7, "2", 2));
            // The group change rewrites only the mask and keeps the templates; an unknown user
            // gives false.
            Assert.Equal(0xFFFFFF02u, _reader.Users[7].Header.accessGroupMask);
            Assert.Equal(Templates(1), _reader.Users[7].Templates);
            Assert.False(connector.SetUserGroup(9, "2", 2));
        }

        [Fact]
        public void GeneralLogAndNewRecordsDownloadTheLog()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            // Identify takes user, event type and TNA event. The user-0 record is expected in
            // neither download, while the event-23 record stays in both, unlike in real-time
            // reads.
            _reader.Identify(7, 55, 1);
            _reader.Identify(0, 55, 1);
            _reader.Identify(8, 23, 2);

            foreach (DataTable log in new[] { connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now), connector.GetNewRecords() })
            {
                Assert.Equal(new object[] { "7", 1, "8", 2 }, log.Rows.Cast<DataRow>().SelectMany(r => new[] { r["EnrollNumber"], r["TnaEvent"] }));
                // Record times are expected close to DateTime.Now, within five seconds.
                Assert.InRange(((DateTime)log.Rows[0]["DateTime"] - DateTime.Now).TotalSeconds, -5, 5);
            }
        }

        [Fact]
        public void LogDownloadReconnectsWhenTheLogCountFails()
        {
            // Logged before the connection, so it shows up in the download but never as a
            // real-time report.
            _reader.Identify(7, 55, 1);
            SupremaBioLiteNetDeviceConnector connector = Connect(DeviceConnection.SupremaMode.TCP, true);
            // A second connector restarts the reader, dropping the first connector's link.
            Assert.True(Connect().Restart());
            // Subscribed after both connects, so only a later reconnect of the first connector
            // fires it, logging a record for user 8.
            connector.ConnectedDevice += (sender, id) => _reader.Identify(8, 55, 1);
            // Two rows mean the download reconnected, which the third "connected 7" notice
            // confirms.
            Assert.Equal(2, connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows.Count);
            Assert.Equal(new[] { "connected 7", "connected 7", "connected 7" }, _notices);
            Assert.Empty(_verified);
            WaitFor(() => _verified.Count > 0);
            // Only the record logged after the reconnect comes back through real-time reads.
            Assert.Equal(8, Assert.Single(_verified).EnrollNumber);
        }

        [Fact]
        public void RealTimeReadsReportNewRecordsSkippingUserZeroAndEvent23()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect(DeviceConnection.SupremaMode.TCP, true);
            // User 0 and event type 23 are expected to be filtered from real-time reports, so only
            // the third record should arrive.
            _reader.Identify(0, 55, 1);
            _reader.Identify(8, 23, 1);
            _reader.Identify(7, 55, 2);
            WaitFor(() => _verified.Count > 0);
            // Gives any wrongly reported record time to arrive before the single-entry check.
            Thread.Sleep(300);
            DeviceConnVerifyEventArgs verify = Assert.Single(_verified);
            Assert.Equal(new object[] { 7, 55, 2 }, new object[] { verify.EnrollNumber, verify.EventType, verify.TnaEvent });

            Assert.True(connector.StopRealTimeReads());
            // After StopRealTimeReads a new record must not be reported, which the pause gives
            // time to show.
            _reader.Identify(7, 55, 2);
            Thread.Sleep(300);
            Assert.Single(_verified);
        }

        [Fact]
        public void ClearLogAndClearAllData()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            connector.SetCompleteUserInfo(7, "Ana", 4321, true, 0, 555, 0, new byte[0], 1, null);
            _reader.Identify(7, 55, 1);
            // ClearLog empties the log only; ClearAllData then also removes users.
            Assert.True(connector.ClearLog(false, DateTime.Now, DateTime.Now));
            Assert.Empty(_reader.Log);
            Assert.Single(_reader.Users);

            _reader.Identify(7, 55, 1);
            Assert.True(connector.ClearAllData());
            Assert.Empty(_reader.Log);
            Assert.Empty(_reader.Users);
        }

        [Fact]
        public void UnlockDoorReleasesAndLocksAgainAfterTheDelay()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            Assert.True(connector.UnlockDoor(300, 1));
            Assert.False(_reader.DoorLocked);
            // The door relocks on its own once the 300 ms delay runs out.
            WaitFor(() => _reader.DoorLocked);
            Assert.True(_reader.DoorLocked);

            Assert.True(Connect().Restart());
            // After the reader restarts, unlock fails without reconnecting, unlike the log
            // download, and the door stays locked.
            Assert.False(connector.UnlockDoor(300, 1));
            Assert.True(_reader.DoorLocked);
        }

        [Fact]
        public void SetTZInfoStoresTheScheduleAndItsGroup()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            Assert.True(connector.SetTZInfo(2, Week(2)));

            BSSDK.BSTimeCodeElemEx[] monday = _reader.Schedules[2].timeCode[(int)DayOfWeek.Monday].codeElement;
            // Block times are minutes after midnight, so 8:00 is 480.
            Assert.Equal(new[] { 480, 510, 540, 570 }, monday.Take(2).SelectMany(e => new[] { (int)e.startTime, (int)e.endTime }));
            // The schedule is named "AccessTZ_" plus its number. An access group with the same
            // number lists schedule IDs 2 then 0, with reader ID 1 matching the serial number
            // given in Create.
            Assert.Equal("AccessTZ_2", Encoding.UTF8.GetString(_reader.Schedules[2].name).TrimEnd('\0'));
            Assert.Equal(new[] { 2, 0 }, _reader.AccessGroups[2].scheduleID.Take(2));
            Assert.Equal(1u, _reader.AccessGroups[2].readerID[0]);
        }

        [Fact]
        public void TimeZonesOverTheReadersLimitsAreRefused()
        {
            foreach (DeviceConnection.SupremaMode mode in new[] { DeviceConnection.SupremaMode.TCP, DeviceConnection.SupremaMode.HTTP })
            {
                SupremaBioLiteNetDeviceConnector connector = Connect(mode);
                // Six blocks break the five-a-day limit, and 33 time zones break the 32-per-group
                // limit.
                Assert.False(connector.SetTZInfo(3, Week(6)));
                Assert.False(connector.SetGroupTZ(3, new ArrayList(Enumerable.Range(1, 33).ToArray())));
            }
            Assert.Empty(_reader.Schedules);
            Assert.Empty(_reader.AccessGroups);
            // Two refusals in each of the two modes give four errors, and nothing reaches the
            // reader.
            Assert.Equal(4, _errors.Count(e => e == "Nao foi possivel enviar os horarios para o terminal Suprema"));
        }

        [Fact]
        public void ReadCardReportsTheCardHeldOrAnError()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            _reader.HoldCard(9876, 2);
            // A held card is taken by one read, so the later reads with nothing held fail.
            Assert.True(connector.ReadCard());
            Assert.Equal(new[] { 9876u, 2u }, new[] { _card.CardNumber, _card.CardCustomID });
            _reader.HoldCard(9877, 1);
            Assert.Equal("9877;1", connector.ReadCardWithReturn());

            Assert.False(connector.ReadCard());
            // Failure gives an empty string here, and each failed read adds one card-read error.
            Assert.Equal("", connector.ReadCardWithReturn());
            Assert.Equal(2, _errors.Count(e => e == "Nao foi possivel ler o cartao"));
        }

        [Fact]
        public void EnrollScansTwoFingerPlacementsOrFailsWithNone()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            byte[] template = Templates(1);
            foreach (Func<byte[]> enroll in new Func<byte[]>[]
            {
                () => connector.StartEnroll(7, 0) ? _enrolled.Template : null,
                () => connector.StartEnrollWithReturn(7, 0),
                () => connector.SetEnrollData(7, 0, 0, "", 0) ? _enrolled.Template : null
            })
            {
                // Cleared so a template left by the previous entry point cannot pass this check.
                _enrolled = null;
                // Two 384-byte placements must come back joined as the 768-byte template; the
                // second call, with no finger placed, must fail.
                _reader.PlaceFinger(template.Take(384).ToArray());
                _reader.PlaceFinger(template.Skip(384).ToArray());
                Assert.Equal(template, enroll());
                Assert.Null(enroll());
            }
        }

        [Fact]
        public void RestartResetsTheReader()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            Assert.True(connector.Restart());
            Assert.False(connector.CheckConnection());
            // Restart by id is expected to fail without restarting the reader again, and its error
            // carries the log-clearing text.
            Assert.False(connector.Restart("7"));
            Assert.Equal(1, _reader.Restarts);
            Assert.Equal(new[] { "Nao foi possivel apagar os registos do terminal Suprema" }, _errors);
        }

        [Fact]
        public void FirmwareVersionIsTheReaders()
        {
            Assert.Equal("1.2.3", Connect().FirmwareVersion());
            Assert.Empty(_errors);
        }

        [Fact]
        public void DeclinedOperationsReportTheirLastErrorAndConstantsStay()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect();
            Assert.False(connector.ConnectCOM());
            // ReadFingerPrint is declined with an empty string and the connecting error, after
            // ConnectCOM's communication error.
            Assert.Equal("", connector.ReadFingerPrint());
            Assert.Equal(new[] { "Erro de comunicacao com o terminal", "Nao foi possivel ligar ao terminal Suprema" }, _errors);
            // These four are expected to answer without adding errors, which the final count of
            // two checks.
            Assert.True(connector.EnableDevice(true));
            Assert.False(connector.RefreshData());
            Assert.Equal("", connector.ReadSystemInfo());
            Assert.True(connector.SetConfigurations(false, true, true, Ip, "", "", Ip, "1471"));
            Assert.Equal(2, _errors.Count);
        }

        [Fact]
        public void HttpModeHandsUsersOnToTheServer()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect(DeviceConnection.SupremaMode.HTTP);
            Assert.Equal(new[] { "connected 7" }, _notices);
            Assert.True(connector.CheckConnection());
            Assert.True(connector.SetCompleteUserInfo(7, "Ana", 4321, true, 1, 555, 2, Templates(2), 3, 4, null));
            Assert.True(connector.SetCompleteUserInfo(8, "Rui", 99, true, 0, 556, 0, new byte[0], 1, null));

            DataRow row = connector.GetUserInfo(7).Rows[0];
            Assert.Equal(new object[] { 7, "Ana", "4321", 1, "555", 3 }, new[] { row["EnrollNumber"], row["Name"], row["Password"], row["Privilege"], row["CardNumber"], row["CardCustomID"] });
            Assert.Equal(Templates(2).Skip(768), (byte[])((DataTable)row["FingerPrints"]).Rows[1]["TemplateBytes"]);
            Assert.Equal(new object[] { 7, 8 }, connector.GetAllUserInfo().Rows.Cast<DataRow>().Select(r => r["EnrollNumber"]));

            Assert.True(connector.SetUserGroup(8, "2", 2));
            Assert.True(connector.DeleteEnrollData(7, 0));
            // After the delete, reading the user gives null with one user-read error, and its
            // group can no longer be set.
            Assert.Null(connector.GetUserInfo(7));
            Assert.Equal(new[] { "Nao foi possivel ler o utilizador do terminal Suprema" }, _errors);
            Assert.False(connector.SetUserGroup(7, "2", 2));
            // Users sent in HTTP mode stay with the server, so the simulated reader's own user
            // list stays empty.
            Assert.Empty(_reader.Users);
        }

        [Fact]
        public void HttpModeHandsTheReadersClockDoorLogAndRestartOnToTheServer()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect(DeviceConnection.SupremaMode.HTTP);
            Assert.True(connector.SetDeviceTime(1));
            // The HTTP path must set the reader's clock as the TCP path does, here one hour ahead.
            Assert.InRange(_reader.Clock - (DateTime.Now.AddHours(1) - new DateTime(1970, 1, 1)).TotalSeconds, -5, 5);

            _reader.Identify(7, 55, 3);
            DataRow row = connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows[0];
            Assert.Equal(new object[] { "7", 3 }, new[] { row["EnrollNumber"], row["TnaEvent"] });

            Assert.True(connector.UnlockDoor(300, 1));
            Assert.False(_reader.DoorLocked);
            WaitFor(() => _reader.DoorLocked);
            Assert.True(_reader.DoorLocked);

            Assert.Equal("1.2.3", connector.FirmwareVersion());
            Assert.True(connector.ClearLog(false, DateTime.Now, DateTime.Now));
            Assert.Empty(_reader.Log);
            Assert.True(connector.Restart());
            Assert.Equal(1, _reader.Restarts);
            Assert.True(connector.Disconnect());
        }

        [Fact]
        public void HttpModeHandsTimeZonesCardsFingersAndConfigurationOnToTheServer()
        {
            SupremaBioLiteNetDeviceConnector connector = Connect(DeviceConnection.SupremaMode.HTTP);
            Assert.True(connector.SetTZInfo(2, Week(2)));
            Assert.True(connector.SetGroupTZ(2, new ArrayList { 2 }));

            _reader.HoldCard(9876, 2);
            Assert.True(connector.ReadCard());
            Assert.Equal(9876u, _card.CardNumber);
            // The first read took the held card, so this one fails.
            Assert.False(connector.ReadCard());
            _reader.HoldCard(9877, 1);
            Assert.Equal("9877;1", connector.ReadCardWithReturn());

            byte[] template = Templates(1);
            _reader.PlaceFinger(template.Take(384).ToArray());
            _reader.PlaceFinger(template.Skip(384).ToArray());
            Assert.Equal(template, connector.StartEnrollWithReturn(7, 0));
            Assert.Null(connector.StartEnrollWithReturn(7, 0));

            connector.SetCompleteUserInfo(7, "Ana", 4321, true, 1, 555, 0, new byte[0], 3, null);
            _reader.Identify(7, 55, 3);
            Assert.True(connector.SetConfigurations(false, true, true, "127.0.0.1", "127.0.0.254", "255.255.255.0", "127.0.0.1", "9000"));
            Assert.Contains("ip=127.0.0.1;gateway=127.0.0.254;subnetMask=255.255.255.0", connector.ReadConfig());
            // The summary counts the one user and one log record; ClearAllData brings both to
            // zero.
            Assert.Equal("firmware=1.2.3;users=1;logs=1", connector.ReadSystemInfo());
            Assert.True(connector.ClearAllData());
            Assert.Equal("firmware=1.2.3;users=0;logs=0", connector.ReadSystemInfo());
            Assert.Empty(_errors);

            Assert.False(Create(DeviceConnection.SupremaMode.HTTP, Port, false, "127.0.0.2").SetConfigurations(false, true, true, "127.0.0.2", "", "", "127.0.0.1", "9000"));
            Assert.Equal(new[] { "Erro de comunicacao com o terminal" }, _errors);
        }
    }
}
