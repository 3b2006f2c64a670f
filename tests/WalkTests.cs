/*
 * Checks walking in FieldTest by holding keys, then measuring displacement over set intervals,
 * height against the terrain, facing and footstep sounds. The leg checks record FootPlanted events
 * with the player's position at each step, and parse the gizmo lines printed by
 * OnDrawGizmosSelected. The last test builds a motor whose feet lack targets and checks that it
 * logs an error and disables itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Code.Player;
using UnityEngine;
using Xunit;

/// <summary>Walking: movement over the terrain, the legs' steps, the body's sway, the gizmos.</summary>
public class WalkTests : GameTest
{
    /// <summary>
    /// Adds the terrain's own height offset to the sampled height to give world ground height.
    /// </summary>
    static float Ground(Vector3 p) => Field.Terrain.SampleHeight(p) + Field.Terrain.transform.position.y;

    [Fact]
    public void WalkSpeedsUpMovesOnTheGroundAndSlowsToAStop()
    {
        Load("FieldTest");
        var start = Field.Player.position;
        Down("w");
        Run(0.2f);
        // A small first step shows the player speeding up from rest.
        Assert.InRange(Field.Player.position.z - start.z, 0.01f, 0.5f);
        Run(1.8f);
        var z = Field.Player.position.z;
        Run(0.5f);
        // At full speed the player covers about 2.5 in 0.5 s, with x and height unchanged.
        Assert.InRange(Field.Player.position.z - z, 2.45f, 2.55f);
        Assert.Equal(start.x, Field.Player.position.x, 3);
        Assert.Equal(Ground(Field.Player.position), Field.Player.position.y, 1);
        Assert.True(Field.Body.forward.z > 0.95f);
        Assert.Equal(9, Count("sound Footstep"));

        Down("d");
        Run(1);
        var p = Field.Player.position;
        Run(0.5f);
        // Diagonal motion moves 1.7..1.8 on each axis in 0.5 s. That is about 2.47 overall, the
        // same speed as straight ahead.
        Assert.InRange(Field.Player.position.x - p.x, 1.7f, 1.8f);
        Assert.InRange(Field.Player.position.z - p.z, 1.7f, 1.8f);
        Assert.True(Vector3.Angle(Field.Body.forward, new Vector3(1, 0, 1)) < 10);

        Up("w");
        Up("d");
        var released = Field.Player.position;
        Printed();
        Run(1);
        // After release the player glides 0.3..1.5 before stopping, and plays no footsteps.
        Assert.InRange(Vector3.Distance(released, Field.Player.position), 0.3f, 1.5f);
        var stopped = Field.Player.position;
        Run(1);
        Assert.True(Vector3.Distance(stopped, Field.Player.position) < 0.001f);
        Assert.Equal(Ground(stopped), stopped.y, 1);
        Assert.Equal(0, Count("sound Footstep"));
    }

    static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

    /// <summary>The first position in a printed gizmo line.</summary>
    static Vector3 Parse(string line)
    {
        // Takes the text between the first parentheses and splits it on ", ". "(1.00, 2.00, 3.00)"
        // gives (1, 2, 3).
        var c = line.Split('(', ')')[1].Split(", ").Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        return new Vector3(c[0], c[1], c[2]);
    }

    [Fact]
    public void FeetStepInTurnAheadOfHomeAndTheBodyLeansBobsAndSettles()
    {
        Load("FieldTest");
        var planted = new List<(int foot, Vector3 at, Vector3 player)>();
        Field.Motor.FootPlanted += (foot, at) => planted.Add((foot, at, Field.Player.position));
        Down("w");
        Run(1);
        planted.Clear();
        Printed();
        float lean = 0, lowest = float.MaxValue, highest = float.MinValue;
        for (int i = 0; i < 100; i++)
        {
            PlayerLoop.Frame();
            Field.Motor.SendMessage("OnDrawGizmosSelected");
            // Lean is the largest downward tilt of the body's forward vector.
            lean = Math.Max(lean, -Field.Body.forward.y);
            var bob = Field.Body.position.y - Field.Player.position.y;
            lowest = Math.Min(lowest, bob);
            highest = Math.Max(highest, bob);
        }
        var walking = Printed();
        Assert.Contains(walking, l => l.StartsWith("gizmo red wire sphere"));
        Assert.Contains(walking, l => l.StartsWith("gizmo cyan line"));
        Assert.True(planted.Count >= 8);
        // Consecutive plantings alternate feet.
        for (int i = 1; i < planted.Count; i++) Assert.NotEqual(planted[i - 1].foot, planted[i].foot);
        foreach (var (_, at, player) in planted)
        {
            // Each foot lands 0.1..1 ahead of the player and 0.1 above the ground.
            Assert.InRange(at.z - player.z, 0.1f, 1f);
            Assert.Equal(Ground(at) + 0.1f, at.y, 1);
        }
        Assert.InRange(lean, 0.1f, 0.15f);
        Assert.True(highest - lowest > 0.005f);

        Up("w");
        Run(2);
        Assert.True(Math.Abs(Field.Body.forward.y) < 0.01f);
        Assert.Equal(1, Field.Body.position.y - Field.Player.position.y, 2);
        var moved = Field.Player.position + new Vector3(0.5f, 0, 0);
        moved.y = Ground(moved);
        // A 0.5 sideways shift with no input must make both feet re-step.
        Field.Player.position = moved;
        planted.Clear();
        Run(1);
        Assert.Equal(new[] { 0, 1 }, planted.Select(p => p.foot).Distinct().OrderBy(f => f));
        Printed();
        Field.Motor.SendMessage("OnDrawGizmosSelected");
        var still = Printed();
        var homes = still.Where(l => l.StartsWith("gizmo yellow wire sphere")).Select(Parse).ToArray();
        var spots = still.Where(l => l.StartsWith("gizmo green wire sphere")).Select(Parse).ToArray();
        Assert.Equal(2, homes.Length);
        // At rest, each foot's planted spot is within 0.2 of its home, horizontally.
        for (int i = 0; i < 2; i++) Assert.InRange(Vector3.Distance(Flat(homes[i]), Flat(spots[i])), 0f, 0.2f);
    }

    [Fact]
    public void MotorWithAFootWithoutTargetLogsAndDisablesItself()
    {
        Load("FieldTest");
        Printed();
        var broken = Scenes.Make("Broken player", Vector3.zero);
        // Both feet lack IK targets. Five seconds later one error has been logged and the motor is
        // disabled, while the game keeps running.
        var motor = broken.AddComponent<PlayerMotor>()
            .Set("_mesh", Scenes.Make("Broken body", Vector3.up, broken.transform).transform).Set("_feet", Scenes.Feet(null, null));
        Run(5);
        Assert.Equal(new[] { "Error: PlayerMotor: a foot has no IK target assigned.", "Spacebar prompt shown" }, Printed());
        Assert.False(motor.enabled);
    }
}
