using System;
using System.Linq;
using StringStore;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// Web ids made of parts joined by the separator: a summary id and a session id
    /// (ID.For(summary).For(session)), or one of them alone.
    /// </summary>
    public static class ID
    {
        public static IdParts CheckForValidID(string webId)
        {
            if (string.IsNullOrWhiteSpace(webId))
                throw new ArgumentException("No id given", nameof(webId));
            return new IdParts(webId.Split(new[] { StringTable.GetString43() }, StringSplitOptions.RemoveEmptyEntries));
        }

        public static IdParts For(string part)
        {
            return new IdParts(new[] { part });
        }
    }

    public class IdParts
    {
        readonly string[] _parts;

        public IdParts(string[] parts)
        {
            _parts = parts;
            ID = parts.LastOrDefault();
        }

        /// <summary>
        /// The last part: the session id of a composite id, or the one id given.
        /// </summary>
        public string ID { get; set; }

        public IdParts For(string part)
        {
            return new IdParts(_parts.Concat(new[] { part }).ToArray());
        }

        public override string ToString()
        {
            return string.Join(StringTable.GetString43(), _parts);
        }

        public static implicit operator string(IdParts parts)
        {
            return parts?.ToString();
        }
    }
}
