using Xunit;

public class StartTests
{
    [Fact]
    public void StartShowsThePlayerWithTheFirstTrack()
    {
        using (var scene = new Scene())
        {
            string shown = scene.Run("show");
            Assert.Contains("PlayerMenu/titleLabel: Song 1", shown);
            Assert.Contains("PlayerMenu/labelCount: 1/3", shown);
        }
    }
}
