/*
 * Checks the title delay, the state the field starts in, pausing, restart, quit and the end
 * cutscene. Scene changes are read from the active scene's name. AssertPaused checks the pause
 * menu, time scale, audio pause and cursor together.
 */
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
        // The title scene hands over between 4.9 and 5.1 s.
        Run(0.2f);
        Assert.Equal("FieldTest", Scene);
    }

    [Fact]
    public void FieldStartsUnpausedAndTakesSpaceOnlyAfterFiveSeconds()
    {
        // A paused-looking state is preset so that loading the field must undo it.
        Time.timeScale = 0;
        AudioListener.pause = Cursor.visible = true;
        Load("FieldTest");
        AssertPaused(false);

        Run(1);
        // Space at 1 s is ignored: it neither turns the radio on nor shows the prompt.
        Press("space");
        Assert.False(Field.Radio.IsTurnedOn);
        Assert.False(Field.Spacebar.activeSelf);

        Run(4);
        Assert.True(Field.Spacebar.activeSelf);
        Press("space");
        Assert.True(Field.Radio.IsTurnedOn);
    }

    static void AssertPaused(bool paused)
    {
        Assert.Equal(paused, Field.PauseMenu.activeSelf);
        Assert.Equal(paused ? 0 : 1, Time.timeScale);
        Assert.Equal(paused, AudioListener.pause);
        Assert.Equal(paused, Cursor.visible);
        Assert.Equal(paused ? CursorLockMode.None : CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void EscapePausesAndResumesEverything()
    {
        Load("FieldTest");
        Run(1);
        Press("escape");
        AssertPaused(true);

        // While paused, scaled time stops, so 10 s pass without the prompt.
        Run(10);
        Assert.False(Field.Spacebar.activeSelf);

        Press("escape");
        AssertPaused(false);
        // The prompt appears after 1 + 3.8 + 0.2 = 5 s of unpaused time.
        Run(3.8f);
        Assert.False(Field.Spacebar.activeSelf);
        Run(0.2f);
        Assert.True(Field.Spacebar.activeSelf);
    }

    [Fact]
    public void RestartResetsTheCountAndReloadsWithInputFiringOnce()
    {
        RadioOn();
        var counter = SatelliteCounter.Instance;
        counter.AddCounter();
        Press("escape");

        Field.Buttons.RestartGame();
        // The frame applies the pending reload. CheckWin then shows the count back at 0.
        PlayerLoop.Frame();
        counter.CheckWin();
        Assert.Contains("Checking Win -> 0/3", Printed());
        AssertPaused(false);
        // Input must fire only once after the reload: space is ignored again, and 1.1 s of w gives
        // exactly 4 footsteps.
        Press("space");
        Assert.False(Field.Radio.IsTurnedOn);
        Down("w");
        Run(1.1f);
        Up("w");
        var printed = Printed();
        Assert.DoesNotContain("sound Radio switch-on", printed);
        Assert.Equal(4, printed.Count(l => l == "sound Footstep"));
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
        // Skip(1) drops the scene's own load line. A load takes effect at the start of the frame
        // after it is requested, so its line carries that frame's time.
        Assert.Equal(expected, Printed(times: true).Skip(1));
    }
}
