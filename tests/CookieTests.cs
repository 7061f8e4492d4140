/*
 * Q pressed once logs the enable message and gives every wheel 175; pressed again it logs the
 * disable message, wheel 0 gets none and wheel 2 keeps 175.
 */
using Xunit;
using static Frames;

/// <summary>The CookieTruck in the example's cookie scene.</summary>
public class CookieTests
{
    [Fact]
    public void QTogglesAllWheelDriveAndSaysSo()
    {
        var host = new Host("cookie");
        Assert.Contains("全轮驱动已启用", Log(() => host.Play("1 1 0 300 Q")));
        host.Play("3 1 0 300");
        Assert.All(host.wheels, w => Near(175, w.motorTorque));
        Assert.Contains("全轮驱动已禁用", Log(() => host.Play("1 1 0 300 Q")));
        host.Play("1 1 0 300");
        Near(0, host.wheels[0].motorTorque);
        Near(175, host.wheels[2].motorTorque);
    }
}
