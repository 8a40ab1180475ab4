/*
 * Checks the driver with no serial peer. testCWT must give -27.6 from its own frame, and with
 * IsSimul set, Activate must succeed even though the port path does not exist.
 */
using Aurora.Api.Devices;
using AuroraCAS;
using Xunit;

public class CASTests
{
    [Fact]
    public void TestCWTParsesItsBuiltInFrame()
    {
        // The 6 is decimal places, so the parsed value need only match to six decimals.
        Assert.Equal(-27.6, new CAS("CAS", false).testCWT(), 6);
    }

    [Fact]
    public void SimulationSettingOpensNoPort()
    {
        var device = new CAS("CAS", false);
        var config = new CASConfig { IsSimul = true };
        ((SerialConnConfig)config.ConnConfig).PortName = "/dev/no-such-port";

        Assert.Equal(DeviceConstants.RET_COM_SUCCESS, device.Activate(config));
        Assert.Equal(10, device.GetHighLimit());
        Assert.Equal(0, device.GetLowLimit());
        Assert.Equal(0, device.GetCurrentWeight());
        Assert.Equal(DeviceConstants.RET_COM_SUCCESS, device.Deactivate());
    }
}
