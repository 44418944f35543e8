using System;

namespace SelfHostedWebAPI.Services
{
    public enum IdKind
    {
        None,
        Summary,
        Track,
        SentinelUniqueID,
        AgentUniqueID
    }

    /// <summary>
    /// An id that names what kind of thing it points at ("Track:agent-id"); an id without a known
    /// kind is of kind None and is taken whole.
    /// </summary>
    public class SentinelQuery
    {
        const char KindSeparator = ':';

        readonly string _id;
        readonly IdKind _kind;

        public SentinelQuery(string id, IdKind kind)
        {
            _id = id;
            _kind = kind;
        }

        public static SentinelQuery Create(string text)
        {
            text = text ?? string.Empty;
            var separator = text.IndexOf(KindSeparator);
            if (separator > 0 && Enum.TryParse(text.Substring(0, separator), false, out IdKind kind) && kind != IdKind.None)
                return new SentinelQuery(text.Substring(separator + 1), kind);
            return new SentinelQuery(text, IdKind.None);
        }

        public IdKind GetKind()
        {
            return _kind;
        }

        public string GetSentinelId()
        {
            return _id;
        }

        public string GetAgentId()
        {
            return _id;
        }

        /// <summary>
        /// Compared with an agent's unique id, the query stands for the id it names.
        /// </summary>
        public static implicit operator string(SentinelQuery query)
        {
            return query?._id;
        }

        /// <summary>
        /// The id in its web form.
        /// </summary>
        public override string ToString()
        {
            return _kind == IdKind.None ? _id : _kind.ToString() + KindSeparator + _id;
        }
    }
}
