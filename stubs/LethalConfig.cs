// Stand-in for LethalConfig, a mod that shows other mods' settings in the game's menu and runs
// only inside the game. Plain: it keeps the description it is given.
namespace LethalConfig
{
    public static class LethalConfigManager
    {
        public static string ModDescription { get; private set; }

        public static void SetModDescription(string description)
        {
            ModDescription = description;
        }
    }
}
