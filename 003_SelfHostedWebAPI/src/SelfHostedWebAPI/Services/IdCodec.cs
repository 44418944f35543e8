using System;
using System.Text;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// Turns an engine id into the form a web id carries (URL-safe Base64 of its UTF-8 bytes) and
    /// back.
    /// </summary>
    public static class IdCodec
    {
        /// <summary>
        /// Decodes a web form back to the engine id; null when the text is no encoded id.
        /// </summary>
        public static string Decode(string encoded)
        {
            if (string.IsNullOrEmpty(encoded))
                return null;
            var text = encoded.Replace('-', '+').Replace('_', '/');
            text = text.PadRight(text.Length + (4 - text.Length % 4) % 4, '=');
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(text));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static string Encode(string id)
        {
            if (id == null)
                return null;
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(id)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
