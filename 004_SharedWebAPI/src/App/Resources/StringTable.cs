namespace App.Resources
{
    /// <summary>
    /// The hidden texts of the web API and its insight tests. Each accessor returns a neutral text made
    /// from its own name; a format keeps the places its callers fill, and the download's content type
    /// is the plain binary one.
    /// </summary>
    internal static class StringTable
    {
        internal static string GetString12() => "GetString12";
        internal static string GetString16() => "GetString16";
        internal static string GetString92() => "GetString92";
        internal static string GetString93() => "GetString93";
        internal static string GetString94() => "GetString94";
        internal static string GetString95() => "GetString95";
        internal static string GetString96() => "GetString96";
        internal static string GetString97() => "GetString97";
        internal static string GetString98() => "GetString98 {0} {1} {2}";
        internal static string GetString99() => "GetString99";
        internal static string GetString100() => "GetString100";
        internal static string GetString101() => "GetString101 {0}";
        internal static string GetString102() => "GetString102";
        internal static string GetString103() => "GetString103";
        internal static string GetString104() => "GetString104";
        internal static string GetString105() => "GetString105 {0} {1}";
        internal static string GetString106() => "GetString106";
        internal static string GetString107() => "GetString107";
        internal static string GetString108() => "GetString108";
        internal static string GetString109() => "GetString109";
        internal static string GetString110() => "GetString110";
        internal static string GetString111() => "GetString111";
        internal static string GetString112() => "GetString112";
        internal static string GetString113() => "GetString113";
        internal static string GetString114() => "GetString114";
        internal static string GetString115() => "GetString115";
        internal static string GetString116() => "GetString116";
        internal static string GetString117() => "GetString117";
        internal static string GetString118() => "GetString118";
        internal static string GetString119() => "GetString119";
        internal static string GetString120() => "GetString120 {0}";
        internal static string GetString121() => "GetString121";
        internal static string GetString122() => "GetString122";
        internal static string GetString123() => "GetString123";
        internal static string GetString124() => "GetString124 {0}";
        internal static string GetString125() => "GetString125";
        internal static string GetString126() => "GetString126";
        internal static string GetString127() => "GetString127";
        internal static string GetString128() => "GetString128 {0}";
        internal static string GetString129() => "GetString129 {0}";
        internal static string GetString130() => "GetString130";
        internal static string GetString131() => "GetString131";
        internal static string GetString132() => "GetString132";
        internal static string GetString133() => "GetString133 {0}";
        internal static string GetString134() => "GetString134 {0}";
        internal static string GetString135() => "GetString135";
        internal static string GetString136() => "GetString136 {0}";
        internal static string GetString137() => "GetString137 {0}";
        internal static string GetString138() => "GetString138";
        internal static string GetString139() => "GetString139";
        internal static string GetString140() => "GetString140";
        internal static string GetString141() => "GetString141";
        internal static string GetString142() => "GetString142";
        internal static string GetString143() => "GetString143";
        internal static string GetString144() => "GetString144";
        internal static string GetString155() => "GetString155";
        internal static string GetString156() => "GetString156";
        internal static string GetString157() => "GetString157";
        internal static string GetString158() => "GetString158";
        internal static string GetString159() => "GetString159";
        internal static string GetString160() => "GetString160";
        internal static string GetString161() => "GetString161 {0}";
        internal static string GetString163() => "GetString163";
        internal static string GetString165() => "GetString165";
        internal static string GetString166() => "GetString166";
        internal static string GetString167() => "GetString167";
        internal static string GetString168() => "GetString168";
        internal static string GetString169() => "application/octet-stream";
        internal static string GetString170() => "GetString170";
    }
}
