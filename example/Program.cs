using System;
using System.IO;
using InteractiveTerminalAPI.UI;
using InteractiveTerminalAPI.UI.Application;
using UnityEngine;

namespace RenlaLin.Example
{
    /// <summary>
    /// Does the host's part: builds the terminal from the moons file named on the command line,
    /// loads the plugin as BepInEx does, then reads each line of standard input as the player's
    /// typing and prints the terminal's screen text after it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Terminal terminal = MoonsFile.BuildTerminal(File.ReadAllLines(args[0]));
            new GameObject("RenlaLin").AddComponent<Plugin>();

            string line;

            while ((line = Console.ReadLine()) != null)
            {
                BaseInteractiveApplication application = InteractiveTerminalManager.CurrentApplication;

                // While a catalogue is open, up, down and enter are keys; any other line is a
                // command again.
                switch (application == null ? null : line.Trim().ToLowerInvariant())
                {
                    case "up":
                        application.MoveCursor(-1);
                        break;

                    case "down":
                        application.MoveCursor(1);
                        break;

                    case "enter":
                        application.Submit();
                        break;

                    default:
                        InteractiveTerminalManager.ParseSentence(terminal, line);
                        break;
                }

                Console.WriteLine(terminal.screenText.text);
            }
        }
    }
}
