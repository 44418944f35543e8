using System.Collections.Generic;

namespace SelfHostedWebAPI.Identity
{
    /// <summary>
    /// A user as the user management pages show and edit it; Claims holds the StorageString of
    /// each claim the user has.
    /// </summary>
    public class UserDTO
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public bool IsRoot { get; set; }
        public IEnumerable<string> Claims { get; set; }
    }
}
