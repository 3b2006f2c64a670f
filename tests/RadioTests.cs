/*
 * Drives the FieldTest radio and satellites with key presses. It asserts on printed sound lines,
 * audio source volumes, slider values and virtual camera priorities. Clarity recomputes a
 * satellite's signal strength from facing and tuning, so that the noise volume can be checked
 * against it. Teleport, Enter and Leave set the player on the sampled terrain height and run one
 * frame, so that trigger zones react before the next assertion.
 */
using System;
using System.Linq;
using Code.Sattelite;
using UnityEngine;
using Xunit;

/// <summary>Radio and satellites: turning on, tuning, the signals, the focus, switching off and the win.</summary>
public class RadioTests : GameTest
{
    [Fact]
    public void SpaceTurnsTheRadioOnOnceAndFadesTheSliderIn()
    {
        Load("FieldTest");
        Run(5.1f);
        // At 5.1 s, before any press, the slider is still transparent and every channel and the
        // noise are silent.
        Assert.Equal(0, Field.SliderBackground.color.a);
        Assert.Equal(0, Field.SliderHandle.color.a);
        Assert.All(Field.Channels.Append(Field.Noise), source => Assert.Equal(0, source.volume));
        Printed();

        Press("space");
        Assert.Equal(new[] { "sound Radio switch-on", "Spacebar prompt hidden" }, Printed());
        Assert.True(Field.Radio.IsTurnedOn);
        Run(1);
        // An alpha near 0.5 after 1 s, and full after 2.1 s, shows a fade of about two seconds.
        Assert.InRange(Field.SliderHandle.color.a, 0.4f, 0.6f);
        Run(1.1f);
        Assert.Equal(1, Field.SliderBackground.color.a);
        Assert.Equal(1, Field.SliderHandle.color.a);
        Press("space");
        // Count sees only lines printed since the last Printed call, so zero means the second
        // press did not switch on again.
        Assert.Equal(0, Count("sound Radio switch-on"));
    }

    [Fact]
    public void QAndETuneFasterAndFasterWithinRangeTickingOnlyWhileOn()
    {
        Load("FieldTest");
        Run(5.1f);
        // Tuning works before the radio is on, but no Tick sound plays then.
        Down("e");
        Run(1);
        Up("e");
        PlayerLoop.Frame();
        Assert.True(Field.Radio.Tune > 94);
        Assert.Equal(0, Count("sound Tick"));

        Press("space");
        var start = Field.Radio.Tune;
        Down("e");
        Run(1);
        var first = Field.Radio.Tune - start;
        Run(1);
        // The second second adds more than twice the first second's change, so holding the key
        // speeds up tuning.
        Assert.True(Field.Radio.Tune - start - first > 2 * first);
        Assert.Equal(Field.Radio.Tune, Field.Slider.value);
        // There is one tick per 0.5 crossed. From 94.3 to 95.8, floor(191.6) − floor(188.6) = 191
        // − 188 gives 3 ticks.
        Assert.Equal(Math.Floor(Field.Radio.Tune * 2) - Math.Floor(start * 2), Count("sound Tick"));
        var released = Field.Radio.Tune;
        Up("e");
        Run(0.5f);
        Assert.Equal(released, Field.Radio.Tune);

        Down("q");
        // Ten seconds of q pins Tune at the lower limit of 88.
        Run(10);
        Assert.Equal(88, Field.Radio.Tune);
        Assert.Equal(88, Field.Slider.value);
    }

    static float Clarity(Satellite satellite)
    {
        var dot = Vector3.Dot((satellite.transform.position - Field.Body.position).normalized, Field.Body.forward);
        // The facing factor maps a dot product of 0.5..1 to 0..1, and the tuning factor falls to 0
        // at 2 away from the frequency. A dot of 0.75 and an offset of 0.5 give 0.5 × 0.75 =
        // 0.375.
        return Mathf.Clamp01((dot - 0.5f) / 0.5f) * Mathf.Clamp01(1 - Math.Abs(Field.Radio.Tune - satellite.Frequency) / 2);
    }

    [Fact]
    public void SatellitesSetTheirChannelsAndTheClearestSetsTheNoise()
    {
        RadioOn();
        Run(0.1f);
        foreach (var satellite in Field.Satellites)
        {
            var distance = Vector3.Distance(Field.Player.position, satellite.transform.position);
            // Each channel's volume is 0.5 × (1 − distance / 100); a satellite 40 away gives 0.3.
            Assert.Equal(0.5f * (1 - distance / 100), Field.Channels[satellite.Channel].volume, 3);
        }
        var nearest = Field.Satellites.OrderBy(s => Vector3.Distance(Field.Player.position, s.transform.position)).First();
        Assert.Same(nearest.transform, Field.SatelliteCamera.Follow);
        // While no satellite is tuned in, the noise sits at its full 0.4.
        Assert.Equal(0.4f, Field.Noise.volume, 3);

        Field.Radio.Tune = 91.5f;
        PlayerLoop.Frame();
        var best = Field.Satellites.Max(Clarity);
        Assert.InRange(best, 0.5f, 0.8f);
        // The clearest satellite reduces the noise by its clarity: with best = 0.6 the noise is
        // 0.4 × 0.4 = 0.16.
        Assert.Equal(0.4f * (1 - best), Field.Noise.volume, 3);

        // Walking back for a second loses the signal, so the noise returns to 0.4.
        Down("s");
        Run(1);
        Assert.Equal(0.4f, Field.Noise.volume, 3);
    }

    void Teleport(Vector3 p)
    {
        p.y = Field.Terrain.SampleHeight(p);
        Field.Player.position = p;
        PlayerLoop.Frame();
    }

    /// <summary>
    /// Stands 2 units south of the satellite, inside its zone.
    /// </summary>
    void Enter(Satellite satellite) => Teleport(satellite.transform.position + new Vector3(0, 0, -2));
    void Leave() => Teleport(new Vector3(52.5f, 0, 60));

    [Fact]
    public void ZonesGiveTheSatelliteCameraPriorityWhileInside()
    {
        Load("FieldTest");
        var satellite = Field.Satellites[1];
        Enter(satellite);
        // Inside a zone, the satellite camera's priority rises to 20 and the player camera's drops
        // to 10. Leaving swaps them back.
        Assert.Equal(20, Field.SatelliteCamera.Priority);
        Assert.Equal(10, Field.PlayerCamera.Priority);
        Assert.Same(satellite.transform, Field.SatelliteCamera.Follow);
        Leave();
        Assert.Equal(10, Field.SatelliteCamera.Priority);
        Assert.Equal(20, Field.PlayerCamera.Priority);
    }

    [Fact]
    public void SpaceInAZoneSwitchesItsSatelliteOffAndTheThirdWins()
    {
        Load("FieldTest");
        Run(5.1f);
        var first = Field.Satellites[0];
        Enter(first);
        // In a zone with the radio off, space turns the radio on instead of switching the
        // satellite off.
        Press("space");
        Assert.True(Field.Radio.IsTurnedOn);
        Assert.True(first.IsOn);
        Leave();
        Assert.False(Field.Spacebar.activeSelf);
        // Space outside any zone leaves every satellite on.
        Press("space");
        Assert.All(Field.Satellites, s => Assert.True(s.IsOn));

        Enter(first);
        Assert.True(Field.Spacebar.activeSelf);
        Printed();
        Press("space");
        Assert.False(first.IsOn);
        Assert.Equal(new[] { "Spacebar prompt hidden", "sound Satellite off" }, Printed());
        // A channel goes silent only on the frame after its satellite is switched off.
        PlayerLoop.Frame();
        Assert.Equal(0, Field.Channels[first.Channel].volume);
        Press("space");
        Leave();
        Enter(first);
        // A satellite that is already off shows no prompt when re-entered.
        Assert.False(Field.Spacebar.activeSelf);
        Run(2);
        // Within 2 s the counter reports the first satellite as 1 of 3.
        Assert.Equal(new[] { "Checking Win -> 1/3" }, Printed().Where(l => l.StartsWith("Checking")));

        foreach (var satellite in Field.Satellites.Skip(1))
        {
            Enter(satellite);
            Press("space");
        }
        Assert.Equal(0.4f, Field.Noise.volume, 3);
        Run(2);
        Assert.Equal(new[] { "Checking Win -> 2/3", "Checking Win -> 3/3" }, Printed().Where(l => l.StartsWith("Checking")));
        // The end scene is applied at the start of this next frame.
        PlayerLoop.Frame();
        Assert.Equal("EndAnimation", Scene);
    }
}
