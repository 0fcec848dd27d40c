/*
 * Page paths for the message and device views.
 */
namespace GarroTra.Navigation
{
    public static class MainPageTypes
    {
        public static string MessagePage = "View/MessagePage.xaml";
        public static string DevicePage = "/View/DevicePage.xaml";
    }
}
