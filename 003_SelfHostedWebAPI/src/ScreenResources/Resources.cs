namespace ScreenResources
{
    /// <summary>
    /// The texts of the account messages, one accessor per name used; each returns a neutral text
    /// made from its own name.
    /// </summary>
    public static class Resources
    {
        public static string login_fail => "login_fail";
        public static string login_success => "login_success ";
        public static string _from => " _from ";
        public static string user_locked => "user_locked";
        public static string user_locked_message => "user_locked_message";
        public static string no_connection => "no_connection";
        public static string user => "user";
        public static string liveshare_user => "liveshare_user";
        public static string unauthenticated => "unauthenticated";
    }
}
