// The host's part: one connector, in TCP mode with real-time reads, for a simulated reader at 127.0.0.1.
using System;
using System.Data;
using System.Diagnostics;
using System.Threading;
using DeviceConnections;

BSSDK.Reader reader = BSSDK.PutReader("127.0.0.1", 1471, "1.5.0");
Trace.Listeners.Add(new ConsoleTraceListener());

var connector = new SupremaBioLiteNetDeviceConnector.SupremaBioLiteNetDeviceConnector("1", "Entrada", "Portaria", 1, "127.0.0.1", 1471, 500,
    (int)DeviceConnection.SupremaMode.TCP, new SupremaServer.SupremaServer(), true, true, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, true);
ManualResetEventSlim verified = new ManualResetEventSlim();
connector.ConnectedDevice += (sender, idDevice) => Console.WriteLine("ConnectedDevice: " + idDevice);
connector.DisconnectedDevice += (sender, idDevice) => Console.WriteLine("DisconnectedDevice: " + idDevice);
connector.ErrorConnectingDevice += (sender, e) => Console.WriteLine("ErrorConnectingDevice: " + e.Message);
connector.RFIDCardVerify += (sender, e) => Console.WriteLine("RFIDCardVerify: card " + e.CardNumber);
connector.EnrollFingerUSB += (sender, e) => Console.WriteLine("EnrollFingerUSB: " + e.Template.Length + " bytes");
connector.UserVerify += (sender, e) =>
{
    Console.WriteLine("UserVerify: user " + e.EnrollNumber + " at " + e.Date + ", T&A event " + e.TnaEvent);
    verified.Set();
};

connector.ConnectEthernet();
connector.SetDeviceTime(0);
// The 768-byte array is the stub's FINGER_SIZE, two 384-byte templates; user 2 below gets an empty
// array.
connector.SetCompleteUserInfo(1, "Ana", 1234, true, 0, 1001, 1, new byte[768], 1, null);
connector.SetCompleteUserInfo(2, "Rui", 5678, true, 1, 1002, 0, new byte[0], 1, null);
foreach (DataRow row in connector.GetAllUserInfo().Rows)
{
    Console.WriteLine("User " + row["EnrollNumber"] + ": card " + row["CardNumber"] + ", privilege " + row["Privilege"] + ", fingers " + ((DataTable)row["FingerPrints"]).Rows.Count);
}

reader.Identify(1, 55, 1);
// Waits at most ten seconds and ignores the result, so the log is read even if UserVerify never
// fired.
verified.Wait(TimeSpan.FromSeconds(10));
foreach (DataRow row in connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows)
{
    Console.WriteLine("Log: user " + row["EnrollNumber"] + " at " + row["DateTime"] + ", T&A event " + row["TnaEvent"]);
}

connector.Disconnect();
