namespace LayoutHelper.Layout.Tests;

public class SmokeTests
{
    [Fact]
    public void Builds() => Assert.NotNull(LayoutProject.CreateNew());
}
