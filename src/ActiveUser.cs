/*
 * Holds the current user's email, bearer token and a screen flag process-wide.
 */
namespace QRCodeGenerator
{
    public static class ActiveUser
    {
        public static string UserEmail{ get; set; }

        public static string Token { get; set; }
        public static bool ScreenFirstAppearance { get; set; }
    }
}
