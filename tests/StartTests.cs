/*
 * Checks that starting the scene first replies UnitySceneLoaded, that a known NativeBridge command
 * runs, replies and changes state, and that an unknown target or method only shows up in the log.
 */
using Xunit;

public class StartTests : SceneTest
{
    [Fact]
    public void SceneStartsAndNativeBridgeAnswers()
    {
        StartScene();
        Assert.Equal("UnitySceneLoaded", Replies[0]);

        Send("NativeBridge SetSwipeInteractivity false", "Nobody Here", "NativeBridge NoSuchMethod");

        Assert.Equal(new[] { "UnitySceneLoaded", "Set swipe interactivity: false" }, Replies);
        Assert.False(TouchManager.instance.SwipeEnabled);
        Assert.Contains(Logs, l => l.Contains("Nobody Here") || l.Contains("Nobody"));
        Assert.Contains(Logs, l => l.Contains("NoSuchMethod"));
    }
}
