// Stands in for the host API's serial device base class: the host calls Activate and
// Deactivate, a device overrides DoActivate and DoDeactivate, and the serial work is handed on
// to System.IO.Ports.SerialPort.
using System;
using System.IO.Ports;

namespace Aurora.Api.Devices
{
    public abstract class SerialPortDevice
    {
        private SerialPort _port;

        protected SerialPortDevice(string deviceId, bool isSimul)
        {
            DeviceId = deviceId;
            IsSimul = isSimul;
        }

        public string DeviceId { get; set; }
        public CommunicationType CommType { get; set; }
        public DeviceType Type { get; set; }
        public bool IsSimul { get; protected set; }
        public object LockThis { get; } = new object();

        public int Activate(IDeviceConfig config)
        {
            return DoActivate(config);
        }

        public int Deactivate()
        {
            return DoDeactivate();
        }

        protected abstract int DoActivate(IDeviceConfig config);

        protected abstract int DoDeactivate();

        public int Open(SerialConnConfig config)
        {
            try
            {
                _port = new SerialPort(config.PortName, config.BaudRate, config.Parity, config.DataBits, config.StopBits);
                _port.ReadTimeout = 1000;
                _port.Open();
                return DeviceConstants.RET_COM_SUCCESS;
            }
            catch (Exception ex)
            {
                Log.E(ex.Message, "Open");
                _port = null;
                return DeviceConstants.ERR_DEVICE_OR_DRIVER_NOT_INITIALIZED;
            }
        }

        public int Close()
        {
            _port?.Close();
            _port = null;
            return DeviceConstants.RET_COM_SUCCESS;
        }

        public bool IsPortOpen()
        {
            return _port != null && _port.IsOpen;
        }

        public bool Write(byte[] data)
        {
            try
            {
                _port.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception ex)
            {
                Log.E(ex.Message, "Write");
                return false;
            }
        }

        // Skips bytes until stx, then stores the frame up to and including etx, or until the
        // buffer is full. Returns the count stored, or 0 when no whole frame came in time.
        public int ReadMessage(byte[] buffer, byte stx, byte etx)
        {
            try
            {
                while (_port.ReadByte() != stx)
                {
                }
                buffer[0] = stx;
                int count = 1;
                while (count < buffer.Length)
                {
                    byte b = (byte)_port.ReadByte();
                    buffer[count++] = b;
                    if (b == etx)
                    {
                        break;
                    }
                }
                return count;
            }
            catch (TimeoutException)
            {
                return 0;
            }
        }
    }
}
