namespace Resources
{
    /// <summary>
    /// The program's hidden texts. Each accessor gives a neutral text made from its own name;
    /// only BG, the prefix of links a page may open, gives a working value.
    /// </summary>
    public static class Strings
    {
        public static string M => "M";
        public static string K => "K";
        public static string gb => "gb";
        public static string HF => "HF";
        public static string Hf => "Hf";
        public static string HG => "HG";
        public static string Hg => "Hg";
        public static string HH => "HH";
        public static string Hh => "Hh";
        public static string Dd => "Dd";
        public static string DE => "DE";
        public static string De => "De";
        public static string DD => "DD";

        public static string BG() => "https://";
        public static string gB() => "gB";
        public static string gC() => "gC";
        public static string gc() => "gc";
        public static string gD() => "gD";
        public static string gd() => "gd";
        public static string ca() => "ca";
        public static string cB() => "cB";
    }
}
