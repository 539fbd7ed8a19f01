/*
 * Finds a moon's route price by searching the terminal's keyword and node graph for a node whose
 * reroute target equals the level's index. ResolvePrice tries three sources in turn. First come
 * nouns of the route keyword whose word matches the moon name, then the nouns and special results
 * of every keyword, then the raw node lists with no name check. Each candidate node starts a fresh
 * bounded depth-first walk via TryResolveNodeChain, and the first hit wins. Name matching strips a
 * leading number from the planet name and compares only letters and digits, case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RenlaLin
{
    internal static class MoonPriceResolver
    {
        /// <summary>
        /// Deepest depth still examined; roots are depth 0, so a walk covers at most five levels of
        /// option links (depths 0 to 4).
        /// </summary>
        private const int MaxSearchDepth = 4;

        /// <summary>
        /// Outcome of a lookup: Known false with Price 0 when nothing matched, and Source holds
        /// "RouteKeyword", "TerminalKeyword", "TerminalNode" or "Unknown" for the stage that found
        /// it.
        /// </summary>
        internal sealed class PriceResult
        {
            public bool Known;
            public int Price;
            public string Source;
        }

        internal static void Initialize()
        {
        }

        /// <summary>
        /// Starts from an unknown result and returns it unchanged if terminal, level or node data
        /// is missing or every stage fails; the first stage to succeed fills in the price and
        /// source label.
        /// </summary>
        internal static PriceResult ResolvePrice(Terminal terminal, SelectableLevel level, int levelIndex)
        {
            var result = new PriceResult
            {
                Known = false,
                Price = 0,
                Source = "Unknown"
            };

            if (terminal == null || level == null || terminal.terminalNodes == null)
            {
                return result;
            }

            int price;

            // Tried first: only nouns of the "route" keyword whose word matches this moon are
            // walked.
            if (TryResolveFromRouteKeyword(terminal, level, levelIndex, out price))
            {
                result.Known = true;
                result.Price = price;
                result.Source = "RouteKeyword";
                return result;
            }

            if (TryResolveFromAllKeywords(terminal, level, levelIndex, out price))
            {
                result.Known = true;
                result.Price = price;
                result.Source = "TerminalKeyword";
                return result;
            }

            // Last resort: walks every node without checking names, so any reachable node whose
            // reroute target equals levelIndex supplies the price.
            if (TryResolveFromNodeLists(terminal, levelIndex, out price))
            {
                result.Known = true;
                result.Price = price;
                result.Source = "TerminalNode";
                return result;
            }

            return result;
        }

        /// <summary>
        /// Looks up the "route" keyword once and walks only the results of nouns whose word
        /// normalises to the same text as the cleaned planet name; null nouns are skipped, and the
        /// first chain yielding a price ends the search.
        /// </summary>
        private static bool TryResolveFromRouteKeyword(Terminal terminal, SelectableLevel level, int levelIndex, out int price)
        {
            price = 0;

            var routeKeyword = FindKeyword(terminal, "route");

            if (routeKeyword == null || routeKeyword.compatibleNouns == null)
            {
                return false;
            }

            string moonName = CleanMoonName(level.PlanetName);

            foreach (var compatibleNoun in routeKeyword.compatibleNouns)
            {
                if (compatibleNoun == null || compatibleNoun.noun == null)
                {
                    continue;
                }

                string nounWord = compatibleNoun.noun.word;

                if (!MoonNamesMatch(moonName, nounWord))
                {
                    continue;
                }

                // A fresh visited set per noun means a node already seen under one noun can still
                // be checked again from another.
                var visited = new HashSet<TerminalNode>();

                if (TryResolveNodeChain(compatibleNoun.result, levelIndex, 0, visited, out price))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans keywords in list order; for each, matching nouns are walked before the keyword's
        /// special result, and the special result is walked without any name check.
        /// </summary>
        private static bool TryResolveFromAllKeywords(Terminal terminal, SelectableLevel level, int levelIndex, out int price)
        {
            price = 0;

            if (terminal.terminalNodes.allKeywords == null)
            {
                return false;
            }

            string moonName = CleanMoonName(level.PlanetName);

            foreach (var keyword in terminal.terminalNodes.allKeywords)
            {
                if (keyword == null)
                {
                    continue;
                }

                if (keyword.compatibleNouns != null)
                {
                    foreach (var compatibleNoun in keyword.compatibleNouns)
                    {
                        if (compatibleNoun == null || compatibleNoun.noun == null)
                        {
                            continue;
                        }

                        if (!MoonNamesMatch(moonName, compatibleNoun.noun.word))
                        {
                            continue;
                        }

                        var visited = new HashSet<TerminalNode>();

                        if (TryResolveNodeChain(compatibleNoun.result, levelIndex, 0, visited, out price))
                        {
                            return true;
                        }
                    }
                }

                if (keyword.specialKeywordResult != null)
                {
                    var visited = new HashSet<TerminalNode>();

                    if (TryResolveNodeChain(keyword.specialKeywordResult, levelIndex, 0, visited, out price))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Regular nodes are walked before special nodes, each as its own root with its own visited
        /// set, so shared subtrees may be walked more than once.
        /// </summary>
        private static bool TryResolveFromNodeLists(Terminal terminal, int levelIndex, out int price)
        {
            price = 0;

            var terminalNodes = terminal.terminalNodes.terminalNodes;

            if (terminalNodes != null)
            {
                foreach (var node in terminalNodes)
                {
                    var visited = new HashSet<TerminalNode>();

                    if (TryResolveNodeChain(node, levelIndex, 0, visited, out price))
                    {
                        return true;
                    }
                }
            }

            var specialNodes = terminal.terminalNodes.specialNodes;

            if (specialNodes != null)
            {
                foreach (var node in specialNodes)
                {
                    var visited = new HashSet<TerminalNode>();

                    if (TryResolveNodeChain(node, levelIndex, 0, visited, out price))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first search: a node matches when its buyRerouteToMoon equals levelIndex, and its
        /// itemCost becomes the price; otherwise each non-null option result is searched at depth +
        /// 1. On failure price is left at 0.
        /// </summary>
        private static bool TryResolveNodeChain(TerminalNode node, int levelIndex, int depth, HashSet<TerminalNode> visited, out int price)
        {
            price = 0;

            if (node == null)
            {
                return false;
            }

            if (depth > MaxSearchDepth)
            {
                return false;
            }

            // The visited set is shared by the whole walk from one root, so cycles through
            // terminalOptions stop here and a node reached by two paths is examined once.
            if (visited.Contains(node))
            {
                return false;
            }

            visited.Add(node);

            if (node.buyRerouteToMoon == levelIndex)
            {
                price = node.itemCost;
                return true;
            }

            if (node.isConfirmationNode && node.itemCost >= 0 && node.buyRerouteToMoon == levelIndex)
            {
                price = node.itemCost;
                return true;
            }

            if (node.terminalOptions == null)
            {
                return false;
            }

            foreach (var option in node.terminalOptions)
            {
                if (option == null || option.result == null)
                {
                    continue;
                }

                if (TryResolveNodeChain(option.result, levelIndex, depth + 1, visited, out price))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first keyword whose word equals the given one ignoring case, skipping null
        /// or empty entries; null when none matches or the keyword list is missing.
        /// </summary>
        private static TerminalKeyword FindKeyword(Terminal terminal, string word)
        {
            if (terminal == null || terminal.terminalNodes == null || terminal.terminalNodes.allKeywords == null)
            {
                return null;
            }

            foreach (var keyword in terminal.terminalNodes.allKeywords)
            {
                if (keyword == null || string.IsNullOrEmpty(keyword.word))
                {
                    continue;
                }

                if (keyword.word.Equals(word, StringComparison.OrdinalIgnoreCase))
                {
                    return keyword;
                }
            }

            return null;
        }

        /// <summary>
        /// A null or empty side never matches, even against another empty name, since Normalize
        /// would turn both into equal empty strings.
        /// </summary>
        private static bool MoonNamesMatch(string left, string right)
        {
            if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right))
            {
                return false;
            }

            return Normalize(left) == Normalize(right);
        }

        /// <summary>
        /// Drops a leading whole-number prefix: "  7 Alpha " trims to "7 Alpha", the text before
        /// the first space parses as 7, leaving "Alpha". A non-numeric prefix, as in "Alpha Beta",
        /// is kept.
        /// </summary>
        private static string CleanMoonName(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            value = value.Trim();

            int spaceIndex = value.IndexOf(' ');

            if (spaceIndex > 0)
            {
                int routeNumber;

                if (int.TryParse(value.Substring(0, spaceIndex), out routeNumber))
                {
                    value = value.Substring(spaceIndex + 1);
                }
            }

            return value.Trim();
        }

        /// <summary>
        /// Keeps only letters and digits, lower-cased invariantly: "Alpha-Beta 2" becomes
        /// "alphabeta2", so punctuation, spacing and case differences do not block a match.
        /// </summary>
        private static string Normalize(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var builder = new StringBuilder();

            foreach (char ch in value)
            {
                if (char.IsLetterOrDigit(ch))
                {
                    builder.Append(char.ToLowerInvariant(ch));
                }
            }

            return builder.ToString();
        }
    }
}
