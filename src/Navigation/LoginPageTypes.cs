/*
 * Page paths for the pre-login sign-in, sign-up and reset-password views.
 */
namespace GarroTra.Navigation
{
    public static class LoginPageTypes
    {
        public static string SigninPage = "/View/BeforeLogin/SignInPage.xaml";
        public static string SignUpPage = "/View/BeforeLogin/SignUpPage.xaml";
        public static string ResetPasswordPage = "/View/BeforeLogin/ResetPasswordPage.xaml";
    }
}
