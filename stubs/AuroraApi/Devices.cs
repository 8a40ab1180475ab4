// Stands in for the host API (Aurora.Api, Aurora.Api.Devices): the settings, constants and log
// that the driver uses, and no more.
using System;
using System.IO.Ports;

namespace Aurora.Api
{
    public static class Log
    {
        public static void E(string message, string where)
        {
            Console.Error.WriteLine("E [" + where + "] " + message);
        }
    }
}

namespace Aurora.Api.Devices
{
    public interface IConnConfig
    {
    }

    public interface IDeviceConfig
    {
    }

    public class SerialConnConfig : IConnConfig
    {
        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public int DataBits { get; set; }
    }

    public static class DeviceConstants
    {
        public const int RET_COM_SUCCESS = 0;
        public const int ERR_DEVICE_OR_DRIVER_NOT_INITIALIZED = -1;
        public const int ERR_COMM_TIMEOUT = -2;
    }

    public enum CommunicationType
    {
        Serial
    }

    public enum DeviceType
    {
        Device
    }
}
