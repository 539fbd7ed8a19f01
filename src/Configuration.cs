/*
 * Registers the mod's settings with the BepInEx config file and sets the mod's description shown
 * by LethalConfig. Initialize has to run once before any entry is read, because each static field
 * stays null until then and the catalogue code reads their Value directly.
 */
using BepInEx.Configuration;
using LethalConfig;

namespace RenlaLin
{
    internal static class Configuration
    {
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<CatalogueSortMode> DefaultSort;
        internal static ConfigEntry<bool> UseWeatherIcons;
        internal static ConfigEntry<string> UnknownPriceText;

        /// <summary>
        /// Bind returns the value already stored under this section and key, or the given default
        /// when there is none. The section and key strings identify the saved setting, so renaming
        /// them drops values users have already chosen.
        /// </summary>
        internal static void Initialize(ConfigFile config)
        {
            Enabled =
                config.Bind(
                    "General",
                    "Enabled",
                    true,
                    "Enables RenlaLin.");

            DefaultSort =
                config.Bind(
                    "Catalogue",
                    "Default Sort",
                    CatalogueSortMode.Name,
                    "Sorting used by the normal 'moons' command.");

            UseWeatherIcons =
                config.Bind(
                    "Catalogue",
                    "Use Weather Icons",
                    true,
                    "Uses weather_icons.png for weather display. Disable to use compact weather text such as STM, RAIN, ECL and FLD.");

            UnknownPriceText =
                config.Bind(
                    "Catalogue",
                    "Unknown Price Text",
                    "?",
                    "Text shown when the route price cannot be determined reliably.");

            LethalConfigManager.SetModDescription(
                "Provides a cleaner Interactive Terminal moon catalogue with weather icons or compact weather text, route prices and sorting.");
        }
    }
}
