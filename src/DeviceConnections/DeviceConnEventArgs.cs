/*
 * Holds the payloads of the reader notifications. Every payload derives from DeviceEventArgs, so
 * each handler gets the device's id and name, and each adds what its event reports: an error text,
 * a verification record, a card read or an enrolled template. Every property is read-only and set
 * once in a constructor.
 */
using System;

namespace DeviceConnections
{
    public abstract class DeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Protected, so only the payload classes below build one.
        /// </summary>
        protected DeviceEventArgs(string idDevice, string name)
        {
            IdDevice = idDevice;
            Name = name;
        }

        public string IdDevice { get; }
        public string Name { get; }
    }

    public class DeviceConnErrorEventArgs : DeviceEventArgs
    {
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime date, string message)
            : base(idDevice, name)
        {
            Ip = ip;
            Date = date;
            // The tests match this against the Portuguese texts of
            // DeviceConnection.GetStringFromLastError.
            Message = message;
        }

        public string Ip { get; }
        public DateTime Date { get; }
        public string Message { get; }
    }

    public class DeviceConnVerifyEventArgs : DeviceEventArgs
    {
        public DeviceConnVerifyEventArgs(string idDevice, string name, string ip, int enrollNumber, int eventType, DateTime date, int verifyMode, string cardNumber, string workCode, int tnaEvent, int doorNumber)
            : base(idDevice, name)
        {
            Ip = ip;
            // An int here, whereas the general-log table carries EnrollNumber as a string;
            // WorkCode is likewise a string here and an int in that table.
            EnrollNumber = enrollNumber;
            EventType = eventType;
            Date = date;
            VerifyMode = verifyMode;
            CardNumber = cardNumber;
            WorkCode = workCode;
            TnaEvent = tnaEvent;
            DoorNumber = doorNumber;
        }

        public string Ip { get; }
        public int EnrollNumber { get; }
        public int EventType { get; }
        public DateTime Date { get; }
        public int VerifyMode { get; }
        public string CardNumber { get; }
        public string WorkCode { get; }
        public int TnaEvent { get; }
        public int DoorNumber { get; }
    }

    public class RFIDCardVerifyEventArgs : DeviceEventArgs
    {
        public RFIDCardVerifyEventArgs(string idDevice, string name, string ip, uint cardNumber, uint cardCustomID)
            : base(idDevice, name)
        {
            Ip = ip;
            // Kept as uint; ReadCardWithReturn gives the same pair as the text "number;customID",
            // for example "9877;1".
            CardNumber = cardNumber;
            CardCustomID = cardCustomID;
        }

        public string Ip { get; }
        public uint CardNumber { get; }
        public uint CardCustomID { get; }
    }

    public class EnrollFingerUSBEventArgs : DeviceEventArgs
    {
        public EnrollFingerUSBEventArgs(string idDevice, string name, DateTime date, byte[] template)
            : base(idDevice, name)
        {
            Date = date;
            Template = template;
        }

        public DateTime Date { get; }
        public byte[] Template { get; }
    }
}
