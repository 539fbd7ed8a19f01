/*
 * Builds the interactive moon catalogue screen, with each subclass choosing only the sort order
 * through SortMode. Initialization checks the enabled setting, applies weather icons to the
 * terminal and asks MoonCatalogue for sorted entries. Each entry becomes a cursor row whose action
 * passes that entry to MoonCatalogue.OpenRouteConfirmation. The finished menu and screen are
 * stored in currentCursorMenu and currentScreen; the disabled and empty cases store a one-line
 * screen and set no menu.
 */
using InteractiveTerminalAPI.UI;
using InteractiveTerminalAPI.UI.Application;
using InteractiveTerminalAPI.UI.Cursor;
using InteractiveTerminalAPI.UI.Screen;

namespace RenlaLin
{
    public abstract class BaseMoonCatalogueApplication : InteractiveTerminalApplication<CursorElement>
    {
        /// <summary>
        /// Read each time Initialization runs, so a subclass backed by a config value reflects the
        /// setting current when the catalogue is opened.
        /// </summary>
        protected abstract CatalogueSortMode SortMode { get; }

        public override void Initialization()
        {
            // Checked before anything touches the terminal, so a disabled mod shows only the
            // notice and builds no entries.
            if (!Configuration.Enabled.Value)
            {
                ShowDisabledScreen();
                return;
            }

            var currentTerminal = this.terminal;

            WeatherIconManager.ApplyToTerminal(currentTerminal);

            var entries = MoonCatalogue.BuildEntries(currentTerminal, SortMode);

            var options = new CursorElement[entries.Count];

            for (int i = 0; i < entries.Count; i++)
            {
                // Copied into a per-iteration local so each row's lambda captures its own entry;
                // capturing i instead would leave every action reading index entries.Count after
                // the loop.
                var entry = entries[i];

                options[i] = new CursorElement
                {
                    Name = MoonCatalogue.FormatRow(entry),
                    Description = string.Empty,
                    Action = () =>
                    {
                        // Both are cleared before the hand-off so this application holds no menu
                        // or screen once the route confirmation takes over.
                        currentCursorMenu = null;
                        currentScreen = null;

                        MoonCatalogue.OpenRouteConfirmation(currentTerminal, entry);
                    }
                };
            }

            // Tested after the loop, so an empty entry list yields a zero-length array and the
            // no-moons screen instead of a menu with nothing to select.
            if (options.Length == 0)
            {
                ShowEmptyScreen();
                return;
            }

            var cursorMenu = CursorMenu<CursorElement>.Create(0, '>', options);

            var screen = BoxedScreen.Create(
                "BM Moon Catalogue",
                new ITextElement[]
                {
                    TextElement.Create("SORT: " + MoonCatalogue.GetSortText(SortMode)),
                    TextElement.Create(" "),
                    TextElement.Create(MoonCatalogue.GetHeader()),
                    TextElement.Create("---------------------------------------------"),
                    cursorMenu,
                    TextElement.Create(" "),
                    TextElement.Create("ENTER: Route to selected moon"),
                    TextElement.Create("moons | moons price | moons price desc")
                });

            currentCursorMenu = cursorMenu;
            currentScreen = screen;

            // The icons flag is true only when the setting is on and the icon manager reports the
            // sheet as available.
            Plugin.Log.LogInfo(
                "Opened BM Moon Catalogue. Entries=" +
                entries.Count +
                ", sort=" +
                SortMode +
                ", icons=" +
                (Configuration.UseWeatherIcons.Value && WeatherIconManager.Available));
        }

        private void ShowDisabledScreen()
        {
            var screen = BoxedScreen.Create(
                "BM Moon Catalogue",
                new ITextElement[]
                {
                    TextElement.Create("RenlaLin is disabled in config.")
                });

            currentScreen = screen;
        }

        private void ShowEmptyScreen()
        {
            var screen = BoxedScreen.Create(
                "BM Moon Catalogue",
                new ITextElement[]
                {
                    TextElement.Create("No moons were found.")
                });

            currentScreen = screen;
        }
    }
}
