using System.Linq;
using Code.Sattelite;
using UnityEngine;
using Xunit;

/// <summary>Build and start: title, field start, pause, the pause menu's buttons, the end cutscene.</summary>
public class StartTests : GameTest
{
    [Fact]
    public void TitleHoldsFiveSecondsThenLoadsTheField()
    {
        Load("SplashScreen");
        Run(4.9f);
        Assert.Equal("SplashScreen", Scene);
        Run(0.2f);
        Assert.Equal("FieldTest", Scene);
    }

    [Fact]
    public void FieldStartsUnpausedAndTakesSpaceOnlyAfterFiveSeconds()
    {
        Time.timeScale = 0;
        Load("FieldTest");
        Assert.Equal(1, Time.timeScale);
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Run(1);
        Press("space");
        Assert.False(Field.Radio.IsTurnedOn);
        Assert.False(Field.Spacebar.activeSelf);

        Run(4);
        Assert.True(Field.Spacebar.activeSelf);
        Press("space");
        Assert.True(Field.Radio.IsTurnedOn);
    }

    [Fact]
    public void EscapePausesAndResumesEverything()
    {
        Load("FieldTest");
        Run(1);
        Press("escape");
        Assert.True(Field.PauseMenu.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Assert.True(AudioListener.pause);
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        Run(10);
        Assert.False(Field.Spacebar.activeSelf);

        Press("escape");
        Assert.False(Field.PauseMenu.activeSelf);
        Assert.Equal(1, Time.timeScale);
        Assert.False(AudioListener.pause);
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Run(3.8f);
        Assert.False(Field.Spacebar.activeSelf);
        Run(0.2f);
        Assert.True(Field.Spacebar.activeSelf);
    }

    [Fact]
    public void RestartResetsTheCountAndReloadsWithInputFiringOnce()
    {
        Load("FieldTest");
        var counter = SatelliteCounter.Instance;
        counter.AddCounter();
        Press("escape");
        var oldField = Field;

        Field.Buttons.RestartGame();
        PlayerLoop.Frame();
        counter.CheckWin();
        Assert.Contains("Checking Win -> 0/3", Printed());
        Assert.NotSame(oldField, Field);
        Assert.Equal(1, Time.timeScale);
        Assert.False(Field.PauseMenu.activeSelf);

        Down("w");
        Run(1.1f);
        Up("w");
        Assert.Equal(4, Count("sound Footstep"));
        Press("escape");
        Assert.True(Field.PauseMenu.activeSelf);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        var quit = false;
        Application.quitting += () => quit = true;
        Load("FieldTest");
        Field.Buttons.QuitGame();
        Assert.True(quit);
        Assert.Contains("Application.Quit", Printed());
    }

    [Fact]
    public void EndCutscenePlaysItsShotsThenLoadsTheTitle()
    {
        Load("EndAnimation");
        Run(16.1f);
        var expected = new[]
        {
            "[0.00] Far camera shown", "[0.00] Animation 1 shown", "[0.00] Question mark shown",
            "[4.00] Question mark hidden", "[4.00] Far camera hidden", "[4.00] Animation 1 hidden", "[4.00] POV camera shown", "[4.00] Animation 2 shown",
            "[6.00] Animation 2 hidden", "[6.00] Animation 3 shown",
            "[8.00] POV camera hidden", "[8.00] Far camera shown", "[8.00] Animation 3 hidden", "[8.00] Animation 5 shown",
            "[16.02] SplashScreen loaded",
        };
        Assert.Equal(expected, Printed(times: true).Skip(1));
    }
}
