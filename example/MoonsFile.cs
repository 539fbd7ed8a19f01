/*
 * Turns moons text into a terminal and a round: each non-blank line becomes a level, a bullet on
 * the moons page and, when it has a price, a route noun that leads to a confirm page and then a
 * reroute node. StartOfRound.Instance and the terminal's catalogue list share one levels array,
 * and the moons and route keywords are added only after every line is read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace RenlaLin.Example
{
    /// <summary>
    /// Builds the game's terminal from moons lines, one moon a line: the planet name as the game
    /// writes it, the weather text and the route price, separated by commas. Weather and price may
    /// be empty; a moon with no price has no route.
    /// </summary>
    public static class MoonsFile
    {
        public static Terminal BuildTerminal(IEnumerable<string> lines)
        {
            var levels = new List<SelectableLevel>();
            var page = new StringBuilder("MOONS\n\n");
            // One confirm keyword object is shared as the option noun of every route page.
            var confirm = new TerminalKeyword { word = "confirm" };
            var keywords = new List<TerminalKeyword> { confirm };
            var routeNouns = new List<CompatibleNoun>();

            foreach (string line in lines)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                // A line needs at least two commas, or fields[1] or fields[2] throws
                // IndexOutOfRangeException; any fields after the third are ignored.
                string[] fields = line.Split(',');
                string planetName = fields[0].Trim();
                string weather = fields[1].Trim();
                string price = fields[2].Trim();
                // "41 Experimentation" gives "Experimentation", while "Sixteen Letters!" has no
                // leading number and stays as it is.
                string moonName = Regex.Replace(planetName, @"^\d+\s+", string.Empty);

                var level = ScriptableObject.CreateInstance<SelectableLevel>();
                level.name = moonName;
                level.PlanetName = planetName;

                // With spaces removed and case ignored, "dust clouds" parses as DustClouds, but
                // empty text or "Rainy + Flooded" matches no member, so the level keeps None.
                if (Enum.TryParse(weather.Replace(" ", string.Empty), true, out LevelWeatherType weatherType))
                {
                    level.currentWeather = weatherType;
                }

                // For example, "* Rend (Rainy + Flooded)", or "* Dine" when the weather is empty.
                page.Append("* " + moonName + (weather.Length > 0 ? " (" + weather + ")" : string.Empty) + "\n");

                if (price.Length > 0)
                {
                    // A price that is not a number throws FormatException.
                    int cost = int.Parse(price);

                    // levels.Count is the index this moon's level takes at the Add below, so the
                    // first line gets 0, and that Add must stay last.
                    var reroute = new TerminalNode
                    {
                        displayText = "Routing autopilot to " + planetName + ".",
                        itemCost = cost,
                        buyRerouteToMoon = levels.Count
                    };

                    var routeNode = new TerminalNode
                    {
                        displayText = "The cost to route to " + planetName + " is " + cost + ".\n\nPlease CONFIRM or DENY.",
                        itemCost = cost,
                        buyRerouteToMoon = -2,
                        terminalOptions = new[] { new CompatibleNoun { noun = confirm, result = reroute } }
                    };

                    var noun = new TerminalKeyword { word = moonName.ToLowerInvariant() };
                    keywords.Add(noun);
                    routeNouns.Add(new CompatibleNoun { noun = noun, result = routeNode });
                }

                levels.Add(level);
            }

            // The page text is read here, once the loop has added every bullet.
            keywords.Add(new TerminalKeyword { word = "moons", specialKeywordResult = new TerminalNode { displayText = page.ToString() } });
            keywords.Add(new TerminalKeyword { word = "route", compatibleNouns = routeNouns.ToArray() });
            StartOfRound.Instance = new StartOfRound { levels = levels.ToArray() };

            return new Terminal
            {
                screenText = new TMP_InputField { text = string.Empty, textComponent = new TMP_Text() },
                terminalNodes = new TerminalNodesList { allKeywords = keywords.ToArray() },
                moonsCatalogueList = StartOfRound.Instance.levels
            };
        }
    }
}
