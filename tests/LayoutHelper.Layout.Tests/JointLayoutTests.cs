/*
 * Checks JointLayout, which places joints at a pitch between two positions, optionally inset by
 * margins, in one of four modes.
 */
namespace LayoutHelper.Layout.Tests;

public class JointLayoutTests
{
    [Theory]
    [InlineData(JointLayoutMode.FromStart, new double[] { 300, 600, 900 })]
    [InlineData(JointLayoutMode.FromEnd, new double[] { 100, 400, 700 })]
    [InlineData(JointLayoutMode.Equal, new double[] { 250, 500, 750 })]
    [InlineData(JointLayoutMode.Center, new double[] { 200, 500, 800 })]
    public void Positions_FollowTheMode(JointLayoutMode mode, double[] expected)
    {
        // For 1000 at pitch 300: FromStart gives 300, 600, 900; FromEnd gives 700, 400, 100; Equal
        // splits it into four 250s; Center puts a joint at 500 and steps 300 each way.
        Assert.Equal(expected, JointLayout.Positions(0, 1000, 300, mode, false));
    }

    [Fact]
    public void Positions_AddEndsKeepMarginsAndRefuseATinyPitch()
    {
        Assert.Equal([0, 300, 600, 900, 1000], JointLayout.Positions(0, 1000, 300, JointLayoutMode.FromStart, true));
        // Given backwards with 100 margins, the span is 100..900, so from 100 the joints fall at
        // 400 and 700.
        Assert.Equal([400, 700], JointLayout.Positions(1000, 0, 300, JointLayoutMode.FromStart, false, 100, 100));
        Assert.Empty(JointLayout.Positions(0, 1000, 99, JointLayoutMode.Equal, true));
        Assert.Equal([500], JointLayout.Positions(0, 1000, 500, JointLayoutMode.FromStart, false));   // not on the far end

        Assert.Equal((100, 900), JointLayout.Inset(1000, 0, 100, 100));
        Assert.Equal((600, 600), JointLayout.Inset(0, 1000, 600, 600));
        // Margins that pass each other close the span at 600; negative margins are ignored.
        Assert.Equal((0, 1000), JointLayout.Inset(0, 1000, -50, -50));

        Assert.Equal(250, JointLayout.Spacing(0, 1000, 300, JointLayoutMode.Equal));
        Assert.Equal(300, JointLayout.Spacing(0, 1000, 300, JointLayoutMode.Center));
        Assert.Equal(200, JointLayout.Spacing(0, 1000, 250, JointLayoutMode.Equal, 100, 100));   // 800 in 4
    }
}
