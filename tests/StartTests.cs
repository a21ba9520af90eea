/*
 * Checks that three seconds after boot the loading screen has opened the menu scene.
 */
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : HostTest {
    [Fact]
    public void LoadingScreenReachesTheMenu() {
        Run("wait 3");
        Assert.Equal(SceneEnum.MENU, SceneManager.GetActiveScene().buildIndex);
        Assert.Contains("scene Menu", output.ToString());
    }
}
