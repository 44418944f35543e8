using System.Text;

namespace SharedWebAPI.Controllers
{
    /// <summary>
    /// Makes a name safe to use as a file name: letters and digits stay, every other run of
    /// characters becomes one separator, and no separator leads or trails.
    /// </summary>
    public static class FileNameSlug
    {
        public static string Create(string name, char separator)
        {
            StringBuilder slug = new StringBuilder();
            bool pending = false;
            foreach (char ch in name ?? string.Empty)
            {
                if (char.IsLetterOrDigit(ch))
                {
                    if (pending && slug.Length > 0)
                        slug.Append(separator);
                    slug.Append(ch);
                    pending = false;
                }
                else
                {
                    pending = true;
                }
            }
            return slug.ToString();
        }
    }
}
