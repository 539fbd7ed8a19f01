/*
 * xUnit tests that start a terminal through Host, type commands and read the catalogue back as
 * rows of name, weather and price. They check the saved config, the five commands, row order,
 * weather codes and icons, the effect of each setting, how a moon's price is found, name cleaning
 * and the fallback to the terminal's catalogue list. One test runs Program.Main with scripted
 * console input to drive the cursor and ENTER.
 */
using System;
using System.IO;
using System.Linq;
using InteractiveTerminalAPI.UI;
using LethalConfig;
using RenlaLin.Example;
using TMPro;
using UnityEngine;
using Xunit;

namespace RenlaLin.Tests
{
    public class CatalogueTests
    {
        /// <summary>
        /// Liquidation has no price and so no route. Dine and Adamance have no weather,
        /// Experimentation and Adamance both cost 0, and Rend's weather joins two kinds.
        /// </summary>
        private const string Moons =
            "41 Experimentation, Foggy, 0\n85 Rend, Rainy + Flooded, 550\n7 Dine, , 600\n44 Liquidation, Eclipsed,\n20 Adamance, , 0";

        [Fact]
        public void LoadingSavesTheConfigAndRegistersTheFiveCommands()
        {
            // Each entry matches a section header or a "Key = value" line in the form
            // ConfigFile.Save writes, with bools in lower case.
            foreach (string entry in new[] { "[General]", "Enabled = true", "[Catalogue]", "Default Sort = Name", "Use Weather Icons = true", "Unknown Price Text = ?" })
            {
                Assert.Contains(entry, Host.LoadedConfig);
            }

            Assert.Contains("moon catalogue", LethalConfigManager.ModDescription);
            Terminal terminal = Host.Start(Moons);

            // Every command lists all five moons, Liquidation included. "MOONS NAME" matches only
            // through ParseSentence's case-insensitive comparison.
            foreach (string command in new[] { "moons", "bmoons", "MOONS NAME", "moons price", "moons price desc" })
            {
                Assert.Equal(5, Host.Rows(Host.Type(terminal, command)).Count);
            }
        }

        [Fact]
        public void MoonsShowsEachMoonWithItsWeatherCodeAndPrice()
        {
            // Rend is listed first in the input but comes second in the rows. With icons off,
            // Rainy + Flooded shows as the code "RAIN+FLD", and no weather shows as an empty cell.
            Terminal terminal = Host.Start("85 Rend, Rainy + Flooded, 550\n41 Experimentation, , 0", icons: "false");
            var rows = Host.Rows(Host.Type(terminal, "moons"));

            Assert.Equal(new[] { "Experimentation", string.Empty, "0" }, rows[0]);
            Assert.Equal(new[] { "Rend", "RAIN+FLD", "550" }, rows[1]);
        }

        /// <summary>
        /// An explicit "name" or "price" argument overrides the default sort, while bare "moons"
        /// follows it. Equal prices fall back to name order in both directions, so Adamance comes
        /// before Experimentation, and the unpriced Liquidation comes last either way.
        /// </summary>
        [Theory]
        [InlineData("moons name", "PriceAscending", "Adamance Dine Experimentation Liquidation Rend")]
        [InlineData("moons price", "PriceDescending", "Adamance Experimentation Rend Dine Liquidation")]
        [InlineData("moons price desc", "Name", "Dine Rend Adamance Experimentation Liquidation")]
        [InlineData("moons", "PriceDescending", "Dine Rend Adamance Experimentation Liquidation")]
        [InlineData("bmoons", "PriceAscending", "Adamance Experimentation Rend Dine Liquidation")]
        public void EachCommandOrdersTheRows(string command, string defaultSort, string order)
        {
            Terminal terminal = Host.Start(Moons, sort: defaultSort);
            var names = Host.Rows(Host.Type(terminal, command)).Select(row => row[0]);

            Assert.Equal(order, string.Join(" ", names));
        }

        [Fact]
        public void EnterRoutesToTheMoonUnderTheCursor()
        {
            // Start runs with no moons, and Main then builds its own terminal from the file.
            Host.Start(string.Empty);
            string moonsFile = Path.GetTempFileName();
            File.WriteAllText(moonsFile, Moons);
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // In name order the rows are Adamance, Dine, Experimentation and so on. Down, down, up
            // moves the cursor 0, 1, 2, 1 and leaves it on Dine, so ENTER prints Dine's route
            // page.
            Console.SetIn(new StringReader("moons\ndown\ndown\nup\nenter\n"));
            Console.SetOut(output);

            try
            {
                Program.Main(new[] { moonsFile });
            }
            finally
            {
                // Runs even if Main throws, so later output reaches the real console and the file
                // is gone.
                Console.SetOut(console);
                File.Delete(moonsFile);
            }

            Assert.Contains("> <line-height=78%>Dine<", output.ToString());
            Assert.EndsWith("Please CONFIRM or DENY.", output.ToString().TrimEnd());
            // The action ends the catalogue, so the terminal is back with the game.
            Assert.Null(InteractiveTerminalManager.CurrentApplication);
        }

        [Fact]
        public void WeatherIconsGoOntoTheTerminalText()
        {
            Terminal terminal = Host.Start(Moons);
            string screen = Host.Type(terminal, "moons");

            // Rend's two weathers become two sprite tags joined by a space. A terminal with no
            // sprite asset gets the icon asset itself.
            Assert.Equal("<sprite name=\"rain\"> <sprite name=\"flood\">", Host.Row(screen, "Rend")[1]);
            Assert.Equal("BM_WeatherIcons", terminal.screenText.textComponent.spriteAsset.name);

            // A terminal that already has sprites keeps them and gets the icons as a fallback, once.
            Terminal other = Host.Start(Moons);
            var gameSprites = ScriptableObject.CreateInstance<TMP_SpriteAsset>();
            other.screenText.textComponent.spriteAsset = gameSprites;
            Host.Type(other, "moons");
            // Typing twice checks that the icons are added to the fallback list only once.
            Host.Type(other, "moons");

            Assert.Same(gameSprites, other.screenText.textComponent.spriteAsset);
            Assert.Equal("BM_WeatherIcons", Assert.Single(gameSprites.fallbackSpriteAssets).name);
        }

        [Fact]
        public void SettingsChangeTheCatalogue()
        {
            Terminal disabled = Host.Start(Moons, enabled: "false");
            string screen = Host.Type(disabled, "moons");

            Assert.Contains("RenlaLin is disabled in config.", screen);
            Assert.Empty(Host.Rows(screen));
            // A disabled catalogue shows only its message and assigns no sprite asset.
            Assert.Null(disabled.screenText.textComponent.spriteAsset);

            // An empty unknown-price setting still shows "?", while "n/a" is shown as given.
            Assert.Equal("?", Host.Row(Host.Type(Host.Start(Moons, unknown: string.Empty), "moons"), "Liquidation")[2]);
            Assert.Equal("n/a", Host.Row(Host.Type(Host.Start(Moons, unknown: "n/a"), "moons"), "Liquidation")[2]);
            Assert.Contains("No moons were found.", Host.Type(Host.Start(string.Empty), "moons"));
        }

        /// <summary>
        /// With the keyword renamed to "travel", the price must be found through its kept nouns, a
        /// special result or the node lists. When the route node sits four links below a listed
        /// node and the reroute five, the price is not found and the unknown text shows.
        /// </summary>
        [Theory]
        [InlineData("another keyword", "550")]
        [InlineData("a special result", "550")]
        [InlineData("the node lists", "550")]
        [InlineData("five links deep", "?")]
        public void PriceIsFoundBeyondTheRouteKeyword(string source, string price)
        {
            Terminal terminal = Host.Start("85 Rend, , 550");
            TerminalKeyword route = terminal.terminalNodes.allKeywords.Single(keyword => keyword.word == "route");
            TerminalNode routeNode = route.compatibleNouns[0].result;
            TerminalNode reroute = routeNode.terminalOptions[0].result;

            // With no "route" keyword left, only the broader searches can find the price.
            route.word = "travel";

            if (source != "another keyword")
            {
                route.compatibleNouns = null;
            }

            if (source == "a special result")
            {
                route.specialKeywordResult = routeNode;
            }

            if (source == "the node lists")
            {
                terminal.terminalNodes.specialNodes.Add(reroute);
            }

            if (source == "five links deep")
            {
                TerminalNode chain = routeNode;

                for (int i = 0; i < 4; i++)
                {
                    chain = new TerminalNode { terminalOptions = new[] { new CompatibleNoun { result = chain } } };
                }

                terminal.terminalNodes.terminalNodes.Add(chain);
            }

            Assert.Equal(price, Host.Rows(Host.Type(terminal, "moons"))[0][2]);

            if (source == "the node lists")
            {
                // The route node is found the same way when no noun names the moon.
                InteractiveTerminalManager.CurrentApplication.Submit();
                // Submit loads the reroute node found in the special nodes list.
                Assert.Same(reroute, terminal.currentNode);
            }
        }

        [Fact]
        public void WeatherComesFromThePageBeforeTheLevel()
        {
            // levels[0] is Rend and levels[1] is Vow, in file order. Rend's page weather Foggy
            // wins over the level's Stormy, and Vow, with none on the page, falls back to Stormy.
            // Blizzard, which is no enum member, is still cut to "BLI".
            Terminal terminal = Host.Start("85 Rend, Foggy, 550\n56 Vow, , 0\n7 Dine, Blizzard + Rainy, 600\n41 Experimentation, , 0", icons: "false");
            StartOfRound.Instance.levels[0].currentWeather = LevelWeatherType.Stormy;
            StartOfRound.Instance.levels[1].currentWeather = LevelWeatherType.Stormy;
            string screen = Host.Type(terminal, "moons");

            Assert.Equal("FOG", Host.Row(screen, "Rend")[1]);
            Assert.Equal("STM", Host.Row(screen, "Vow")[1]);
            Assert.Equal("BLI+RAIN", Host.Row(screen, "Dine")[1]);
            Assert.Equal(string.Empty, Host.Row(screen, "Experimentation")[1]);

            Terminal withIcons = Host.Start("7 Dine, Blizzard + Rainy, 600");
            // Icons replace only the weathers that have one, so Blizzard stays as a code.
            Assert.Equal("BLI <sprite name=\"rain\">", Host.Row(Host.Type(withIcons, "moons"), "Dine")[1]);
        }

        [Fact]
        public void MoonNamesAreCleanedMatchedAndCut()
        {
            // "A Rather Long Moon Name" is cut to 13 letters plus "...", 16 in all, while "Sixteen
            // Letters!", already 16, is kept whole.
            Terminal terminal = Host.Start("41 Experimentation, , 0\n9 A Rather Long Moon Name, , 300\nSixteen Letters!, , 0");
            // Renamed with a capital and a hyphen, the noun must still match Experimentation for
            // its price of 0 to be found.
            terminal.terminalNodes.allKeywords.Single(keyword => keyword.word == "experimentation").word = "Experi-Mentation";
            string screen = Host.Type(terminal, "moons");

            Assert.Equal(
                new[] { "A Rather Long...", "Experimentation", "Sixteen Letters!" },
                Host.Rows(screen).Select(row => row[0]));
            Assert.Equal("300", Host.Rows(screen)[0][2]);
            Assert.Equal("0", Host.Row(screen, "Experimentation")[2]);

            // The cursor moves from row 0 to Experimentation, and ENTER shows its route page.
            InteractiveTerminalManager.CurrentApplication.MoveCursor(1);
            InteractiveTerminalManager.CurrentApplication.Submit();
            Assert.StartsWith("The cost to route to 41 Experimentation", terminal.screenText.text);
        }

        [Fact]
        public void LevelsFallBackToTheTerminalsCatalogueList()
        {
            Terminal terminal = Host.Start(Moons);
            // With no round instance, the rows come from the terminal's moonsCatalogueList.
            StartOfRound.Instance = null;

            Assert.Equal(5, Host.Rows(Host.Type(terminal, "moons")).Count);
        }
    }
}
