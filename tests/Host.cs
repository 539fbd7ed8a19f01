using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InteractiveTerminalAPI.UI;
using RenlaLin.Example;
using UnityEngine;
using Xunit;

// The plugin, its config and StartOfRound are static, as in the game, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenlaLin.Tests
{
    /// <summary>
    /// Plays the host: loads the plugin once as BepInEx does, over a fresh config file, edits that
    /// file as a player does, and types into terminals built by the example's own builder.
    /// </summary>
    internal static class Host
    {
        internal static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.ModGuid + ".cfg");

        /// <summary>
        /// The config file as the plugin's Awake wrote it.
        /// </summary>
        internal static readonly string LoadedConfig;

        private static readonly Plugin plugin;

        static Host()
        {
            if (File.Exists(ConfigPath))
            {
                File.Delete(ConfigPath);
            }

            plugin = new GameObject("RenlaLin").AddComponent<Plugin>();
            LoadedConfig = File.ReadAllText(ConfigPath);
        }

        internal static Terminal Start(string moons, string enabled = "true", string sort = "Name", string icons = "true", string unknown = "?")
        {
            File.WriteAllText(
                ConfigPath,
                "[General]\nEnabled = " + enabled +
                "\n[Catalogue]\nDefault Sort = " + sort +
                "\nUse Weather Icons = " + icons +
                "\nUnknown Price Text = " + unknown + "\n");

            plugin.Config.Reload();
            return MoonsFile.BuildTerminal(moons.Split('\n'));
        }

        internal static string Type(Terminal terminal, string sentence)
        {
            InteractiveTerminalManager.ParseSentence(terminal, sentence);
            return terminal.screenText.text;
        }

        /// <summary>
        /// The catalogue's rows on the screen, each as its name, weather and price.
        /// </summary>
        internal static List<string[]> Rows(string screen)
        {
            const string rowStart = "<line-height=78%>";

            return screen.Split('\n')
                .Where(line => line.Contains(rowStart))
                .Select(line => line.Substring(line.IndexOf(rowStart) + rowStart.Length)
                    .Split(new[] { "<pos=47%>", "<pos=79%>" }, StringSplitOptions.None)
                    .Select(column => column.Trim())
                    .ToArray())
                .ToList();
        }

        internal static string[] Row(string screen, string name)
        {
            return Rows(screen).Single(row => row[0] == name);
        }
    }
}
