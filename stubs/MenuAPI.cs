// Stand-in for the menu library that LangHost.RefreshMenu finds by name: counts how often the
// pages added on top were closed.
namespace MenuLib
{
    public static class MenuAPI
    {
        public static int Closed;

        public static void CloseAllPagesAddedOnTop() => Closed++;
    }
}
