// Stands in for the weighing indicator: run as `Scale PORT WEIGHT SNO`, it answers each frame
// that the driver sends on PORT with the weight and SNO it was given and the limits it was sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Text;

var port = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.Two);
port.Open();
new Indicator(double.Parse(args[1], CultureInfo.InvariantCulture), int.Parse(args[2])).Serve(port);

public class Indicator
{
    private readonly double _weight;
    private readonly Dictionary<string, int> _values = new Dictionary<string, int> { ["SP1"] = 0, ["SP2"] = 0 };

    public Indicator(double weight, int sno)
    {
        _weight = weight;
        _values["SNO"] = sno;
    }

    // Answers frames until the port is closed.
    public void Serve(SerialPort port)
    {
        var frame = new StringBuilder();
        port.ReadTimeout = 200;
        while (port.IsOpen)
        {
            char c;
            try
            {
                c = (char)port.ReadByte();
            }
            catch (TimeoutException)
            {
                continue;
            }
            catch (Exception)
            {
                return;
            }
            if (c == '\x02')
                frame.Clear();
            frame.Append(c);
            if (c == '\x03')
            {
                byte[] reply = Encoding.ASCII.GetBytes(Answer(frame.ToString()));
                port.Write(reply, 0, reply.Length);
            }
        }
    }

    // Read: STX "01" 'R' command ETX. Write: STX "01" 'W' command, six digits, ETX.
    private string Answer(string frame)
    {
        string cmd = frame.Substring(4, 3);
        if (frame[3] == 'W')
        {
            _values[cmd] = int.Parse(frame.Substring(7, 6));
            return "\x02" + "01W" + cmd + "\x03";
        }
        if (cmd == "CWT")
        {
            string sign = _weight < 0 ? "-" : "+";
            return "\x02" + "01RCWTSTNT" + sign + Math.Abs(_weight).ToString("00000.0", CultureInfo.InvariantCulture) + "kg\x03";
        }
        return "\x02" + "01R" + cmd + _values[cmd].ToString("000000") + "\x03";
    }
}
