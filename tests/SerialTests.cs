using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Aurora.Api.Devices;
using AuroraCAS;
using Xunit;

// A socat pseudo-terminal pair: the driver opens A, the other party B.
public sealed class Cable : IDisposable
{
    /// <summary>
    /// Each cable gets its own temporary directory, so the a and b links of cables alive at the
    /// same time never clash.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("cas").FullName;
    private readonly Process _socat;

    public Cable()
    {
        // raw and echo=0 pass bytes unchanged and keep the terminal from echoing a frame back to
        // its sender.
        _socat = Process.Start("socat", $"pty,raw,echo=0,link={A} pty,raw,echo=0,link={B}");
        // Waits at most 50 × 100 ms = 5 s for both links. If they never appear, the constructor
        // still returns and opening the port fails later.
        for (int i = 0; i < 50 && !(File.Exists(A) && File.Exists(B)); i++)
            Thread.Sleep(100);
    }

    public string A => Path.Combine(_dir, "a");
    public string B => Path.Combine(_dir, "b");

    public CAS Activate(out int result)
    {
        var device = new CAS("CAS", false);
        var config = new CASConfig();
        ((SerialConnConfig)config.ConnConfig).PortName = A;
        result = device.Activate(config);
        return device;
    }

    public void Dispose()
    {
        // Killing socat removes the pair, so any port still open on A or B loses its peer, which
        // ReportsACableThatIsGone relies on.
        _socat.Kill();
        _socat.WaitForExit();
        Directory.Delete(_dir, true);
    }
}

// The indicator stand-in answering on B, and the driver activated on A.
public sealed class IndicatorOnCable : IDisposable
{
    private readonly Cable _cable = new Cable();
    private readonly SerialPort _port;
    private readonly Thread _indicator;

    public IndicatorOnCable()
    {
        _port = new SerialPort(_cable.B, 9600, Parity.None, 8, StopBits.Two);
        _port.Open();
        // Serve loops while the port is open, so closing _port ends this thread. -12.5 and 7 are
        // what ReadsTheWeight and ReadsSNO expect.
        _indicator = new Thread(() => new Indicator(-12.5, 7).Serve(_port));
        _indicator.Start();
        Device = _cable.Activate(out int result);
        Assert.Equal(DeviceConstants.RET_COM_SUCCESS, result);
    }

    public CAS Device { get; }

    public void Dispose()
    {
        // The driver releases A first, then closing B stops Serve so Join can return, and only
        // then is socat killed.
        Device.Deactivate();
        _port.Close();
        _indicator.Join();
        _cable.Dispose();
    }
}

/// <summary>
/// One fixture serves all three tests, so SP1 and SP2 values written by one test stay in the
/// indicator for the others.
/// </summary>
public class SerialTests : IClassFixture<IndicatorOnCable>
{
    private readonly CAS _device;

    public SerialTests(IndicatorOnCable indicator)
    {
        _device = indicator.Device;
    }

    [Fact]
    public void ReadsTheWeight()
    {
        Assert.Equal(-12.5, _device.GetCurrentWeight(), 6);
    }

    [Fact]
    public void SetsAndReadsTheLimits()
    {
        Assert.Equal(DeviceConstants.RET_COM_SUCCESS, _device.SetSP1(15));
        Assert.Equal(DeviceConstants.RET_COM_SUCCESS, _device.SetSP2(35));
        Assert.Equal(15, _device.GetLowLimit());
        Assert.Equal(35, _device.GetHighLimit());
    }

    [Fact]
    public void ReadsSNO()
    {
        Assert.Equal(DeviceConstants.RET_COM_SUCCESS, _device.GetSNO(out int sno));
        Assert.Equal(7, sno);
    }
}

public class OnlineTests
{
    [Fact]
    public void GoesOnlineAndReportsErrors()
    {
        var missing = new CAS("CAS", false);
        var config = new CASConfig();
        ((SerialConnConfig)config.ConnConfig).PortName = "/dev/no-such-port";
        Assert.NotEqual(DeviceConstants.RET_COM_SUCCESS, missing.Activate(config));

        using var cable = new Cable();
        var device = cable.Activate(out int result);
        Assert.Equal(DeviceConstants.RET_COM_SUCCESS, result);
        // Nothing answers on B, so the read runs out of time. After Deactivate, SetSP1 reports the
        // driver as not initialized.
        Assert.Equal(DeviceConstants.ERR_COMM_TIMEOUT, device.GetSNO(out _));
        Assert.Equal(DeviceConstants.RET_COM_SUCCESS, device.Deactivate());
        Assert.Equal(DeviceConstants.ERR_DEVICE_OR_DRIVER_NOT_INITIALIZED, device.SetSP1(15));
    }

    [Fact]
    public void ReportsACableThatIsGone()
    {
        // One cable per read: on a port whose peer is gone only the first write fails, a second one blocks.
        var weightCable = new Cable();
        var weighing = weightCable.Activate(out _);
        var numberCable = new Cable();
        var numbering = numberCable.Activate(out _);
        weightCable.Dispose();
        numberCable.Dispose();

        Assert.Equal(DeviceConstants.ERR_COMM_TIMEOUT, weighing.GetCWT(out _));
        Assert.Equal(DeviceConstants.ERR_COMM_TIMEOUT, numbering.GetSNO(out _));
    }
}
