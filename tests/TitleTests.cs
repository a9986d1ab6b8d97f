using System.Linq;
using Xunit;

// The title screen (Start scene)
public class TitleTests
{
    [Fact]
    public void TitleOpensWithEmptySlotsAndMusic()
    {
        var run = new Run().Play("show");
        Assert.Equal(8, run.Shown("text ").Count(l => l.EndsWith(": no data")));
        Assert.Contains("music: BGM0", run.Output);
    }
}
