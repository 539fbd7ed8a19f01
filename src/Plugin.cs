/*
 * Plugin entry point: on load it sets up logging, configuration, the price resolver and the
 * weather icon sheet, then registers the catalogue applications under their terminal commands.
 */
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using InteractiveTerminalAPI.UI;

namespace RenlaLin
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency("ainavt.lc.lethalconfig", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("WhiteSpike.InteractiveTerminalAPI", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGuid = "com.obdatro.RenlaLin";
        public const string ModName = "RenlaLin";
        public const string ModVersion = "0.3.1";

        internal static ManualLogSource Log;

        /// <summary>
        /// Static guard so setup and command registration run once per process, even if Awake is
        /// called again.
        /// </summary>
        private static bool initialized;

        /// <summary>
        /// Resolved on each read from the loaded assembly's folder, so the image must sit next to
        /// the plugin file.
        /// </summary>
        internal static string WeatherIconPath
        {
            get
            {
                string pluginDir = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);
                return Path.Combine(pluginDir, "weather_icons.png");
            }
        }

        private void Awake()
        {
            if (initialized)
            {
                return;
            }

            initialized = true;
            Log = Logger;
            Log.LogInfo(ModName + " v" + ModVersion + " initializing...");

            // Configuration is set up before the applications are registered, since each catalogue
            // reads its settings when opened.
            Configuration.Initialize(Config);
            MoonPriceResolver.Initialize();

            WeatherIconManager.Initialize(WeatherIconPath);

            RegisterApplications();

            Log.LogInfo(ModName + " loaded.");
        }

        private static void RegisterApplications()
        {
            // "moons" and "bmoons" both open the default-sort catalogue; the other three commands
            // fix the order regardless of config.
            InteractiveTerminalManager.RegisterApplication<MoonCatalogueApplication>("moons", false);
            InteractiveTerminalManager.RegisterApplication<MoonCatalogueNameApplication>("moons name", false);
            InteractiveTerminalManager.RegisterApplication<MoonCataloguePriceApplication>("moons price", false);
            InteractiveTerminalManager.RegisterApplication<MoonCataloguePriceDescendingApplication>("moons price desc", false);
            InteractiveTerminalManager.RegisterApplication<MoonCatalogueApplication>("bmoons", false);
        }
    }
}
