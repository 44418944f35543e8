using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNetCore.Identity;

namespace SharedWebAPI.Models {
    /// <summary>
    /// A user of the web interface. IDsOfSummaries is filled from the user's claims when it is
    /// loaded, not stored.
    /// </summary>
    public class ApplicationUser : IdentityUser {
        public bool IsRoot { get; set; }
        public string WebID { get; set; }

        [NotMapped]
        public List<string> IDsOfSummaries { get; set; }
    }
}
