using System.Linq;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// One claim per policy name that an [Authorize] attribute names: a user holding the claim
    /// whose type is StorageString passes the policy of that name.
    /// </summary>
    public class WebClaimDefinition
    {
        public static readonly WebClaimDefinition[] Definitions = new[]
        {
            new WebClaimDefinition("AlertsManagement"),
            new WebClaimDefinition("SessionManagement"),
            new WebClaimDefinition("SettingsManagement"),
            new WebClaimDefinition("SummaryManagement"),
            new WebClaimDefinition("TargetManagement"),
            new WebClaimDefinition("UserManagement"),
        };

        public WebClaimDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The claim type kept in the user store and in the signed-in principal.
        /// </summary>
        public string StorageString => Name;

        /// <summary>
        /// The definition stored under the given claim type, or null for a type that names no policy.
        /// </summary>
        public static WebClaimDefinition Find(string storageString)
        {
            return Definitions.FirstOrDefault(d => d.StorageString == storageString);
        }
    }
}
