/*
 * Holds the settings CAS.DoActivate reads: a serial connection defaulting to 9600 baud, 8 data
 * bits, no parity and two stop bits, plus a simulation flag and low/high weight limits.
 */
using System.IO.Ports;
using Aurora.Api;
using Aurora.Api.Devices;
using PropertyTools.DataAnnotations;

namespace AuroraCAS
{
    public class CASConfig : IDeviceConfig
    {
        public IConnConfig ConnConfig { get; set; }

        /// <summary>
        /// When true, DoActivate switches the driver to simulation even if the constructor flag was
        /// false, and skips opening the port.
        /// </summary>
        [DisplayName("Simulation Mode (this device)")]
        public bool IsSimul { get; set; } = false;

        [Category("Limit")]
        public double LowLimit { get; set; } = 20;
        public double HighLimit { get; set; } = 40;

        public CASConfig()
        {
             ConnConfig = new SerialConnConfig()
             { 
                 BaudRate = 9600,
                 Parity = Parity.None,
                 StopBits= StopBits.Two,
                 DataBits = 8
             };            
        }
    }
}
