namespace Sockets
{
    /// <summary>
    /// Accessors of the core library's hidden strings. Each returns a neutral text made from its own
    /// name; where its caller needs a working value (SQL, parameter names, a format) it returns the plainest
    /// one that works.
    /// </summary>
    public static class StringResources
    {
        public static string oN() => "oN";

        public static string er() => "er";

        public static string E() => "E";

        public static string Nw() => "Nw {0} {1}";

        public static string Nx() => "Nx";

        public static string DeleteQueryText() => "DELETE FROM Records";

        public static string ParameterizedQueryText() => "INSERT INTO Records (Id, Name) VALUES (@Id, @Name)";

        public static string FirstParameterName() => "@Id";

        public static string SecondParameterName() => "@Name";

        public static string UpdateQueryText() => "UPDATE Records SET Name = upper(Name)";
    }
}
