using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the engine afresh with the example's scenes and reads what the game prints.
/// </summary>
public abstract class GameTest : IDisposable
{
    readonly StringWriter _output = new StringWriter();
    readonly TextWriter _console = Console.Out;

    protected GameTest()
    {
        PlayerLoop.Reset();
        Scenes.Register();
        Console.SetOut(_output);
    }

    public void Dispose() => Console.SetOut(_console);

    protected static Scenes.FieldScene Field => Scenes.Field;
    protected static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>Loads the scene and runs its first frame.</summary>
    protected static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        PlayerLoop.Frame();
    }

    protected static void Run(float seconds) => PlayerLoop.Run(seconds);
    protected static void Down(string key) => Keyboard.QueueKey(key, true);
    protected static void Up(string key) => Keyboard.QueueKey(key, false);

    protected static void Press(string key)
    {
        Down(key);
        Up(key);
        PlayerLoop.Frame();
    }

    /// <summary>The lines printed since the last call, without their times unless asked.</summary>
    protected string[] Printed(bool times = false)
    {
        var lines = _output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => times ? l : l.Substring(l.IndexOf(']') + 2)).ToArray();
        _output.GetStringBuilder().Clear();
        return lines;
    }

    protected int Count(string line) => Printed().Count(l => l == line);

    /// <summary>FieldTest after its first 5 s, with the radio turned on.</summary>
    protected void RadioOn()
    {
        Load("FieldTest");
        Run(5.1f);
        Press("space");
        Printed();
    }
}
