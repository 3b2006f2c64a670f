/*
 * Drives the game from standard input after registering the scenes and loading SplashScreen. Each
 * non-empty line is split on spaces into a command word and an optional argument. down and up
 * queue a key event, wait advances the player loop by some seconds and then prints Scenes.Status,
 * and click and gizmos act on FieldTest objects held in Scenes.Field. Reading ends at end of input
 * or once Application.quitting has fired.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: plays the host's part. Registers the scenes, starts with SplashScreen and runs the
/// loop on commands read from standard input, one a line, until its end or Application.Quit.
/// </summary>
public static class Program
{
    public static void Main()
    {
        var quit = false;
        // The flag is tested before each read, so no line after the quit is handled.
        Application.quitting += () => quit = true;
        Scenes.Register();
        SceneManager.LoadScene("SplashScreen");
        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // A missing argument becomes an empty string, which QueueKey rejects, so a bare "down"
            // prints "unknown key: ".
            var argument = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "down":
                case "up":
                    if (!Keyboard.QueueKey(argument, words[0] == "down")) Console.WriteLine($"unknown key: {argument}");
                    break;
                // Parsed with the invariant culture, so "0.5" means half a second under any
                // locale; a wait whose argument does not parse falls to default and is reported as
                // an unknown command.
                case "wait" when float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                    PlayerLoop.Run(seconds);
                    Console.WriteLine(Scenes.Status());
                    break;
                case "click" when argument == "restart" || argument == "quit":
                    if (SceneManager.GetActiveScene().name != "FieldTest" || !Scenes.Field.PauseMenu.activeSelf)
                        Console.WriteLine("the pause menu is not showing");
                    else if (argument == "restart") Scenes.Field.Buttons.RestartGame();
                    else Scenes.Field.Buttons.QuitGame();
                    break;
                case "gizmos":
                    if (SceneManager.GetActiveScene().name != "FieldTest") Console.WriteLine("no player to select here");
                    else Scenes.Field.Motor.SendMessage("OnDrawGizmosSelected");
                    break;
                default:
                    Console.WriteLine($"unknown command: {line.Trim()}");
                    break;
            }
        }
    }
}
