/*
 * Builds the rows of the terminal moon catalogue and opens the route confirmation for a chosen
 * moon. BuildEntries walks the level array and collects, for each moon, a cleaned name, a weather
 * string and a price from MoonPriceResolver, then sorts the list by the chosen mode. The weather
 * comes from the game's own processed moons text, or from the level's current weather when that
 * text gives none. FormatRow and GetHeader turn entries into TextMeshPro rich-text rows whose
 * columns line up at fixed percentage positions. OpenRouteConfirmation finds the route node by
 * keyword noun or by level index and passes it to a non-public terminal method through reflection,
 * whose lookup is cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Logging;

namespace RenlaLin
{
    /// <summary>
    /// Per-moon row data. LevelIndex is the position in the level array the entry came from, and it
    /// is what the fallback route-node search compares against buyRerouteToMoon. Price is
    /// meaningful only when PriceKnown is true.
    /// </summary>
    internal sealed class MoonEntry
    {
        internal SelectableLevel Level;
        internal int LevelIndex;
        internal string Name;
        internal string Weather;
        internal bool PriceKnown;
        internal int Price;
        internal string PriceSource;
    }

    internal static class MoonCatalogue
    {
        /// <summary>
        /// Caches the lookup of Terminal.TextPostProcess; searchedForTextPostProcess records that
        /// the lookup has run, so a missing method is not searched for again.
        /// </summary>
        private static MethodInfo textPostProcessMethod;
        private static bool searchedForTextPostProcess;
        /// <summary>
        /// Caches a non-public Terminal method. It has no searched flag, so while it is null the
        /// lookup repeats on every route request.
        /// </summary>
        private static MethodInfo loadNewNodeIfAffordableMethod;

        /// <summary>
        /// Lazily captures the first parenthesized text on a line, for example 'Rainy' from '* Moon
        /// (Rainy)'.
        /// </summary>
        private static readonly Regex WeatherParenthesesRegex =
            new Regex(@"\((.*?)\)", RegexOptions.Compiled);

        /// <summary>
        /// Returns an empty list rather than null when the terminal or the level array is missing,
        /// so callers can always iterate the result.
        /// </summary>
        internal static List<MoonEntry> BuildEntries(
            Terminal terminal,
            CatalogueSortMode sortMode)
        {
            List<MoonEntry> entries =
                new List<MoonEntry>();

            if (terminal == null)
            {
                return entries;
            }

            SelectableLevel[] levels =
                GetLevels(terminal);

            if (levels == null)
            {
                return entries;
            }

            // Fetched once before the loop, because each moon's weather lookup scans this whole
            // text.
            string originalCatalogue =
                GetExistingCatalogueText(terminal);

            for (int i = 0; i < levels.Length; i++)
            {
                SelectableLevel level =
                    levels[i];

                // Null slots are skipped but i still advances, so LevelIndex keeps the array
                // position rather than a count of valid moons.
                if (level == null)
                {
                    continue;
                }

                MoonEntry entry =
                    new MoonEntry();

                entry.Level =
                    level;

                entry.LevelIndex =
                    i;

                entry.Name =
                    GetCleanMoonName(level);

                entry.Weather =
                    ResolveWeather(
                        level,
                        entry.Name,
                        originalCatalogue);

                MoonPriceResolver.PriceResult price =
                    MoonPriceResolver.ResolvePrice(
                        terminal,
                        level,
                        i);

                entry.PriceKnown =
                    price.Known;

                entry.Price =
                    price.Price;

                entry.PriceSource =
                    price.Source;

                entries.Add(entry);
            }

            // Sorting waits until every price is resolved, because the price modes compare
            // PriceKnown and Price across entries.
            SortEntries(
                entries,
                sortMode);

            Plugin.Log.LogInfo(
                "JALRERIX catalogue built " +
                entries.Count +
                " moon entries. Sort=" +
                sortMode);

            return entries;
        }

        /// <summary>
        /// Prefers the round's level list and uses the terminal's catalogue list only as a
        /// fallback. LevelIndex values refer to whichever array is returned here.
        /// </summary>
        private static SelectableLevel[] GetLevels(
            Terminal terminal)
        {
            if (StartOfRound.Instance != null &&
                StartOfRound.Instance.levels != null)
            {
                return StartOfRound.Instance.levels;
            }

            if (terminal != null &&
                terminal.moonsCatalogueList != null)
            {
                return terminal.moonsCatalogueList;
            }

            return null;
        }

        /// <summary>
        /// The name column is cut to 16 characters, weather starts at 47% of the line width and
        /// price at 79%. The price is right-aligned in five characters, so 60 becomes '   60', and
        /// a 20-character name keeps 13 characters plus '...'. The line-height tag tightens row
        /// spacing.
        /// </summary>
        internal static string FormatRow(MoonEntry entry)
        {
            if (entry == null)
            {
                return string.Empty;
            }

            string name =
                Truncate(
                    entry.Name,
                    16);

            string price =
                GetPriceText(entry);

            int weatherVisualUnits;

            string weather =
                FormatWeatherForRow(
                    entry.Weather,
                    out weatherVisualUnits);

            string paddedPrice =
                price.PadLeft(5);

            return
                "<line-height=78%>" +
                name +
                "<pos=47%>" +
                weather +
                "<pos=79%>" +
                paddedPrice;
        }

        /// <summary>
        /// Uses the same 47% and 79% positions as FormatRow, so the headings sit over their
        /// columns.
        /// </summary>
        internal static string GetHeader()
        {
            return
                "MOON<pos=47%>WEATHER<pos=79%>PRICE";
        }

        /// <summary>
        /// An unknown price shows the configured text, falling back to '?' when that setting is
        /// empty.
        /// </summary>
        private static string GetPriceText(
            MoonEntry entry)
        {
            if (entry != null &&
                entry.PriceKnown)
            {
                return entry.Price.ToString();
            }

            string unknown =
                Configuration.UnknownPriceText.Value;

            if (string.IsNullOrEmpty(unknown))
            {
                unknown = "?";
            }

            return unknown;
        }

        /// <summary>
        /// Produces compact text codes when icons are turned off, sprite tags when icons are on and
        /// loaded, and compact text again when icons are on but the sheet failed to load. Empty or
        /// 'None' weather gives an empty cell. visualUnits counts one per icon and one per
        /// character of a text code, so 'Rainy+Foggy' in icon mode gives two tags separated by a
        /// space and 2 units.
        /// </summary>
        private static string FormatWeatherForRow(
            string weather,
            out int visualUnits)
        {
            visualUnits = 0;

            if (string.IsNullOrWhiteSpace(weather))
            {
                return string.Empty;
            }

            if (weather.Trim().Equals(
                "None",
                StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            if (!Configuration.UseWeatherIcons.Value)
            {
                string compactWeather =
                    CompactWeather(weather);

                visualUnits =
                    compactWeather.Length;

                return compactWeather;
            }

            if (WeatherIconManager.Available)
            {
                string[] parts =
                    weather.Split(
                        new char[] { '+' },
                        StringSplitOptions.RemoveEmptyEntries);

                StringBuilder result =
                    new StringBuilder();

                int written =
                    0;

                // A part with no sprite falls back to a short uppercase code, so unrecognized
                // weather still shows something in the cell.
                foreach (string part in parts)
                {
                    string weatherName =
                        part.Trim();

                    string iconTag =
                        WeatherIconManager.GetTag(
                            weatherName);

                    // written counts every part, icon or code, so exactly one space separates
                    // neighbouring parts and none comes first.
                    if (written > 0)
                    {
                        result.Append(' ');
                    }

                    if (!string.IsNullOrEmpty(iconTag))
                    {
                        result.Append(iconTag);
                        visualUnits += 1;
                    }
                    else
                    {
                        string unknownCode =
                            GetUnknownWeatherCode(
                                weatherName);

                        result.Append(
                            unknownCode);

                        visualUnits +=
                            unknownCode.Length;
                    }

                    written++;
                }

                return result.ToString();
            }

            string textWeather =
                CompactWeather(
                    weather);

            visualUnits =
                textWeather.Length;

            return
                textWeather;
        }

        /// <summary>
        /// Takes the first three letters or digits, uppercased, and skips other characters: 'heat
        /// wave' gives 'HEA' and 'x-1' gives 'X1'. Input with no letters or digits gives '?'.
        /// </summary>
        private static string GetUnknownWeatherCode(
            string weather)
        {
            if (string.IsNullOrWhiteSpace(weather))
            {
                return "?";
            }

            StringBuilder result =
                new StringBuilder();

            foreach (char character in weather)
            {
                if (char.IsLetterOrDigit(character))
                {
                    result.Append(
                        char.ToUpperInvariant(character));
                }

                // Checked after every character, so the loop stops as soon as three have been
                // collected.
                if (result.Length >= 3)
                {
                    break;
                }
            }

            if (result.Length == 0)
            {
                return "?";
            }

            return result.ToString();
        }

        /// <summary>
        /// Any mode other than the two price modes is labeled NAME, which matches SortEntries,
        /// where those same modes fall through to name order.
        /// </summary>
        internal static string GetSortText(
            CatalogueSortMode sort)
        {
            if (sort ==
                CatalogueSortMode.PriceAscending)
            {
                return "PRICE ^";
            }

            if (sort ==
                CatalogueSortMode.PriceDescending)
            {
                return "PRICE v";
            }

            return "NAME";
        }

        /// <summary>
        /// Failures are only logged: a missing route node, a missing method or an exception thrown
        /// by the invoked call changes nothing on screen.
        /// </summary>
        internal static void OpenRouteConfirmation(
            Terminal terminal,
            MoonEntry entry)
        {
            if (terminal == null ||
                entry == null)
            {
                return;
            }

            TerminalNode routeNode =
                FindRouteNode(
                    terminal,
                    entry);

            if (routeNode == null)
            {
                Plugin.Log.LogWarning(
                    "Could not find route node for " +
                    entry.Name +
                    ".");

                return;
            }

            try
            {
                // LoadNewNodeIfAffordable is non-public, so it is reached through reflection, and
                // the result is cached once it is found.
                if (loadNewNodeIfAffordableMethod == null)
                {
                    loadNewNodeIfAffordableMethod =
                        typeof(Terminal).GetMethod(
                            "LoadNewNodeIfAffordable",
                            BindingFlags.Instance | BindingFlags.NonPublic);
                }

                if (loadNewNodeIfAffordableMethod == null)
                {
                    Plugin.Log.LogError(
                        "Terminal.LoadNewNodeIfAffordable could not be found.");

                    return;
                }

                Plugin.Log.LogInfo(
                    "Opening vanilla route confirmation for " +
                    entry.Name +
                    ". LevelIndex=" +
                    entry.LevelIndex +
                    ", Price=" +
                    routeNode.itemCost);

                // Invoked on the terminal instance with the route node as its single argument. A
                // signature mismatch surfaces as an exception that the catch below logs.
                loadNewNodeIfAffordableMethod.Invoke(
                    terminal,
                    new object[]
                    {
                        routeNode
                    });
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError(
                    "Failed opening route confirmation for " +
                    entry.Name +
                    ": " +
                    exception);
            }
        }

        /// <summary>
        /// Tries the 'route' keyword's compatible nouns first, matching each noun word to the moon
        /// name after normalization, and returns that noun's result node. When none matches, it
        /// scans the regular node list and then the special node list for a node whose
        /// buyRerouteToMoon equals the entry's LevelIndex. The first match in this order wins.
        /// </summary>
        private static TerminalNode FindRouteNode(
            Terminal terminal,
            MoonEntry entry)
        {
            if (terminal == null ||
                entry == null ||
                terminal.terminalNodes == null)
            {
                return null;
            }

            TerminalKeyword routeVerb =
                FindKeyword(
                    terminal,
                    "route");

            if (routeVerb != null &&
                routeVerb.compatibleNouns != null)
            {
                foreach (CompatibleNoun compatibleNoun in routeVerb.compatibleNouns)
                {
                    // A noun that lacks a word or a result node cannot be matched or opened, so it
                    // is skipped.
                    if (compatibleNoun == null ||
                        compatibleNoun.noun == null ||
                        compatibleNoun.result == null)
                    {
                        continue;
                    }

                    if (MoonNamesMatch(
                        entry.Name,
                        compatibleNoun.noun.word))
                    {
                        return compatibleNoun.result;
                    }
                }
            }

            TerminalNode routeNode =
                FindRouteNodeInList(
                    terminal.terminalNodes.terminalNodes,
                    entry.LevelIndex);

            if (routeNode != null)
            {
                return routeNode;
            }

            return
                FindRouteNodeInList(
                    terminal.terminalNodes.specialNodes,
                    entry.LevelIndex);
        }

        /// <summary>
        /// Returns the first node in list order that reroutes to the given index, or null for a
        /// null list or no match.
        /// </summary>
        private static TerminalNode FindRouteNodeInList(
            List<TerminalNode> nodes,
            int levelIndex)
        {
            if (nodes == null)
            {
                return null;
            }

            foreach (TerminalNode node in nodes)
            {
                if (node == null)
                {
                    continue;
                }

                if (node.buyRerouteToMoon == levelIndex)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first keyword whose word equals the given text, ignoring case; keywords with
        /// empty words are skipped.
        /// </summary>
        private static TerminalKeyword FindKeyword(
            Terminal terminal,
            string word)
        {
            if (terminal == null ||
                terminal.terminalNodes == null ||
                terminal.terminalNodes.allKeywords == null)
            {
                return null;
            }

            foreach (TerminalKeyword keyword in terminal.terminalNodes.allKeywords)
            {
                if (keyword == null ||
                    string.IsNullOrEmpty(keyword.word))
                {
                    continue;
                }

                if (keyword.word.Equals(
                    word,
                    StringComparison.OrdinalIgnoreCase))
                {
                    return keyword;
                }
            }

            return null;
        }

        /// <summary>
        /// Empty names never match. Otherwise both sides are reduced to lowercase letters and
        /// digits, so 'Moon-A' and 'moona' compare equal.
        /// </summary>
        private static bool MoonNamesMatch(
            string left,
            string right)
        {
            if (string.IsNullOrEmpty(left) ||
                string.IsNullOrEmpty(right))
            {
                return false;
            }

            return
                NormalizeMoonName(left) ==
                NormalizeMoonName(right);
        }

        /// <summary>
        /// Returns null only when there is no moons node or it has no display text. It calls the
        /// non-public TextPostProcess through reflection with the display text and the node. When
        /// that method is absent, throws, or returns empty text, the raw display text is returned
        /// instead.
        /// </summary>
        private static string GetExistingCatalogueText(
            Terminal terminal)
        {
            TerminalNode moonsNode =
                FindOriginalMoonsNode(terminal);

            if (moonsNode == null ||
                string.IsNullOrEmpty(moonsNode.displayText))
            {
                return null;
            }

            try
            {
                if (!searchedForTextPostProcess)
                {
                    // The flag is set before the lookup, so a failed lookup is not retried on
                    // later builds.
                    searchedForTextPostProcess = true;

                    textPostProcessMethod =
                        typeof(Terminal).GetMethod(
                            "TextPostProcess",
                            BindingFlags.Instance | BindingFlags.NonPublic);
                }

                if (textPostProcessMethod == null)
                {
                    return moonsNode.displayText;
                }

                object result =
                    textPostProcessMethod.Invoke(
                        terminal,
                        new object[]
                        {
                            moonsNode.displayText,
                            moonsNode
                        });

                string processedText =
                    result as string;

                if (!string.IsNullOrEmpty(processedText))
                {
                    return processedText;
                }
            }
            catch (Exception exception)
            {
                Plugin.Log.LogDebug(
                    "Could not read original processed moons text: " +
                    exception.Message);
            }

            return moonsNode.displayText;
        }

        /// <summary>
        /// Returns the special result of the first 'moons' keyword that has one; 'moons' keywords
        /// without a special result are passed over.
        /// </summary>
        private static TerminalNode FindOriginalMoonsNode(
            Terminal terminal)
        {
            if (terminal == null ||
                terminal.terminalNodes == null ||
                terminal.terminalNodes.allKeywords == null)
            {
                return null;
            }

            foreach (TerminalKeyword keyword in terminal.terminalNodes.allKeywords)
            {
                if (keyword == null ||
                    string.IsNullOrEmpty(keyword.word))
                {
                    continue;
                }

                if (!keyword.word.Equals(
                    "moons",
                    StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (keyword.specialKeywordResult != null)
                {
                    return keyword.specialKeywordResult;
                }
            }

            return null;
        }

        /// <summary>
        /// Weather parsed from the game's catalogue text comes first. Only when no parenthesized
        /// value is found for this moon does it fall back to the name of the level's currentWeather
        /// enum value. 'None' is passed on as text, and FormatWeatherForRow renders it as an empty
        /// cell.
        /// </summary>
        private static string ResolveWeather(
            SelectableLevel level,
            string moonName,
            string originalCatalogue)
        {
            string catalogueWeather =
                ExtractWeatherFromExistingCatalogue(
                    originalCatalogue,
                    moonName);

            if (!string.IsNullOrWhiteSpace(catalogueWeather))
            {
                return catalogueWeather.Trim();
            }

            if (level.currentWeather == LevelWeatherType.None)
            {
                return "None";
            }

            return level.currentWeather.ToString();
        }

        /// <summary>
        /// Both the moon name and each line are reduced to lowercase letters and digits. A line is
        /// used when its reduced form contains the reduced name anywhere, and the first such line
        /// with non-empty parenthesized text wins. For example, name 'Alpha' and line '7 Alpha
        /// (Foggy)' reduce to 'alpha' and '7alphafoggy', so 'Foggy' is returned. Matching lines
        /// without parentheses are skipped, and null means no weather was found.
        /// </summary>
        private static string ExtractWeatherFromExistingCatalogue(
            string catalogue,
            string moonName)
        {
            if (string.IsNullOrEmpty(catalogue) ||
                string.IsNullOrEmpty(moonName))
            {
                return null;
            }

            string normalizedMoonName =
                NormalizeMoonName(moonName);

            // Carriage returns are removed first, so text with CRLF endings splits into the same
            // lines as LF text.
            string[] lines =
                catalogue.Replace("\r", string.Empty)
                    .Split('\n');

            foreach (string rawLine in lines)
            {
                if (string.IsNullOrWhiteSpace(rawLine))
                {
                    continue;
                }

                string line =
                    rawLine.Trim();

                string normalizedLine =
                    NormalizeMoonName(line);

                if (normalizedLine.IndexOf(
                    normalizedMoonName,
                    StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                Match match =
                    WeatherParenthesesRegex.Match(line);

                if (!match.Success ||
                    match.Groups.Count < 2)
                {
                    continue;
                }

                string weather =
                    match.Groups[1].Value.Trim();

                if (!string.IsNullOrEmpty(weather))
                {
                    return weather;
                }
            }

            return null;
        }

        /// <summary>
        /// Splits combined weather on '+', converts each part to a short code, drops parts that
        /// convert to empty, such as None, and rejoins the rest with '+'. 'Stormy+Flooded' becomes
        /// 'STM+FLD' and 'Rainy+None' becomes 'RAIN'.
        /// </summary>
        private static string CompactWeather(string weather)
        {
            if (string.IsNullOrWhiteSpace(weather))
            {
                return string.Empty;
            }

            string[] parts =
                weather.Split(
                    new char[] { '+' },
                    StringSplitOptions.RemoveEmptyEntries);

            List<string> compact =
                new List<string>();

            foreach (string part in parts)
            {
                string value =
                    CompactWeatherName(part.Trim());

                if (!string.IsNullOrEmpty(value))
                {
                    compact.Add(value);
                }
            }

            return string.Join(
                "+",
                compact.ToArray());
        }

        /// <summary>
        /// Known names map to fixed codes after trimming and lowercasing. 'none' maps to empty so
        /// CompactWeather drops it, and any other name falls back to its first three letters or
        /// digits.
        /// </summary>
        private static string CompactWeatherName(string weather)
        {
            if (string.IsNullOrWhiteSpace(weather))
            {
                return string.Empty;
            }

            switch (weather.Trim().ToLowerInvariant())
            {
                case "eclipsed":
                    return "ECL";

                case "flooded":
                    return "FLD";

                case "rainy":
                    return "RAIN";

                case "foggy":
                    return "FOG";

                case "stormy":
                    return "STM";

                case "tornado":
                    return "TOR";

                case "meteor shower":
                    return "MET";

                case "dust clouds":
                    return "DST";

                case "none":
                    return "";
            }

            return GetUnknownWeatherCode(weather);
        }

        /// <summary>
        /// Both price modes put entries with known prices ahead of unknown ones and order the known
        /// ones by price, ascending or descending. Ties, and the whole unknown group, are then
        /// ordered by name. Any other mode sorts by name alone.
        /// </summary>
        private static void SortEntries(
            List<MoonEntry> entries,
            CatalogueSortMode mode)
        {
            if (mode == CatalogueSortMode.PriceAscending)
            {
                entries.Sort(
                    delegate(
                        MoonEntry left,
                        MoonEntry right)
                    {
                        int knownComparison =
                            CompareKnownPrice(left, right);

                        if (knownComparison != 0)
                        {
                            return knownComparison;
                        }

                        if (left.PriceKnown &&
                            right.PriceKnown)
                        {
                            int priceComparison =
                                left.Price.CompareTo(right.Price);

                            if (priceComparison != 0)
                            {
                                return priceComparison;
                            }
                        }

                        return CompareName(left, right);
                    });

                return;
            }

            if (mode == CatalogueSortMode.PriceDescending)
            {
                entries.Sort(
                    delegate(
                        MoonEntry left,
                        MoonEntry right)
                    {
                        int knownComparison =
                            CompareKnownPrice(left, right);

                        if (knownComparison != 0)
                        {
                            return knownComparison;
                        }

                        if (left.PriceKnown &&
                            right.PriceKnown)
                        {
                            // The arguments are swapped here to put the highest price first; the
                            // known-before-unknown rule above is not reversed.
                            int priceComparison =
                                right.Price.CompareTo(left.Price);

                            if (priceComparison != 0)
                            {
                                return priceComparison;
                            }
                        }

                        return CompareName(left, right);
                    });

                return;
            }

            entries.Sort(
                delegate(
                    MoonEntry left,
                    MoonEntry right)
                {
                    return CompareName(left, right);
                });
        }

        /// <summary>
        /// Returns -1 when only the left price is known and 1 when only the right one is, so known
        /// prices come first in both price orders. 0 leaves the decision to the caller.
        /// </summary>
        private static int CompareKnownPrice(
            MoonEntry left,
            MoonEntry right)
        {
            if (left.PriceKnown &&
                !right.PriceKnown)
            {
                return -1;
            }

            if (!left.PriceKnown &&
                right.PriceKnown)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Ordinal ignore-case comparison, so the order follows character codes rather than culture
        /// rules.
        /// </summary>
        private static int CompareName(
            MoonEntry left,
            MoonEntry right)
        {
            return string.Compare(
                left.Name,
                right.Name,
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Uses PlanetName, falling back to the level's object name and then to 'Unknown'. A
        /// leading number and whitespace are stripped, so '7 Alpha' becomes 'Alpha'; names without
        /// that prefix are only trimmed.
        /// </summary>
        private static string GetCleanMoonName(
            SelectableLevel level)
        {
            if (level == null)
            {
                return "Unknown";
            }

            string name =
                level.PlanetName;

            if (string.IsNullOrWhiteSpace(name))
            {
                name =
                    level.name;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                return "Unknown";
            }

            name =
                name.Trim();

            Match match =
                Regex.Match(
                    name,
                    @"^\d+\s+(.+)$");

            if (match.Success &&
                match.Groups.Count > 1)
            {
                name =
                    match.Groups[1].Value.Trim();
            }

            return name;
        }

        /// <summary>
        /// Keeps only letters and digits, lowercased: '7 Alpha-B' becomes '7alphab'. Catalogue
        /// lines keep their number prefix while entry names drop it, and they still match because
        /// ExtractWeatherFromExistingCatalogue tests containment.
        /// </summary>
        private static string NormalizeMoonName(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            StringBuilder builder =
                new StringBuilder();

            foreach (char character in value)
            {
                if (char.IsLetterOrDigit(character))
                {
                    builder.Append(
                        char.ToLowerInvariant(character));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Cuts the value to maximum characters. Above three it reserves three for '...', so a
        /// 20-character name truncated to 16 keeps 13 characters; at three or below it cuts without
        /// an ellipsis.
        /// </summary>
        private static string Truncate(
            string value,
            int maximum)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (value.Length <= maximum)
            {
                return value;
            }

            if (maximum <= 3)
            {
                return value.Substring(
                    0,
                    maximum);
            }

            return
                value.Substring(
                    0,
                    maximum - 3) +
                "...";
        }
    }
}
