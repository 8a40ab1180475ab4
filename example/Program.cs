// The host's part: run as `example PORT [LOW HIGH]`, or `example simul`. It fills the driver's
// settings, activates it, sends the limits, reads the indicator back and deactivates it.
using System;
using System.Globalization;
using Aurora.Api.Devices;
using AuroraCAS;

var config = new CASConfig();
if (args[0] == "simul")
    config.IsSimul = true;
else
    ((SerialConnConfig)config.ConnConfig).PortName = args[0];
if (args.Length >= 3)
{
    config.LowLimit = double.Parse(args[1], CultureInfo.InvariantCulture);
    config.HighLimit = double.Parse(args[2], CultureInfo.InvariantCulture);
}

var device = new CAS("CAS", false);
Console.WriteLine("Activate: " + device.Activate(config));
Console.WriteLine("SetSP1: " + device.SetSP1((int)config.LowLimit));
Console.WriteLine("SetSP2: " + device.SetSP2((int)config.HighLimit));
Console.WriteLine("GetLowLimit: " + device.GetLowLimit());
Console.WriteLine("GetHighLimit: " + device.GetHighLimit());
int result = device.GetSNO(out int sno);
Console.WriteLine("GetSNO: " + result + ", SNO " + sno);
Console.WriteLine("GetCurrentWeight: " + device.GetCurrentWeight().ToString(CultureInfo.InvariantCulture));
Console.WriteLine("Deactivate: " + device.Deactivate());
