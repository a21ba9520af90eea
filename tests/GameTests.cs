using System.Linq;
using Xunit;

public class GameTests : HostTest {
    [Fact]
    public void PairsAreMatchedByTapping() {
        OpenLevel(4);
        int before = Board().Count;
        PuzzleTileView[] pair = FreePair();
        Tap(pair[0]);
        Tap(pair[1]);
        Run("wait 2", "look");
        Assert.Equal(before - 2, Board().Count);
        Assert.Contains("text txtScore: 100", output.ToString());
        Assert.Contains("text txtRemainingTiles: " + (before - 2), output.ToString());
    }
}
