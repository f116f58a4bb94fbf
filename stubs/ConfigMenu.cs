// Stand-in for the in-game config-menu mod that LangHost.RefreshMenu finds by name: whether its
// popup is open, which the host sets, and how often the mod menu was rebuilt.
namespace REPOConfig
{
    public static class ConfigMenu
    {
        public static bool hasPopupMenuOpened;
        public static int Rebuilt;

        public static void CreateModMenu() => Rebuilt++;
    }
}
