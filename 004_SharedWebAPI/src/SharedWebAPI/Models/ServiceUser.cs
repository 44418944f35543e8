/*
 * Describes a user as the service reports it: name, claims, flags, a message, the live-share, user
 * and root switches, and the license mode.
 */
using Seldevel.Licensing;
using System.Collections.Generic;

namespace SharedWebAPI.Models {
    public class ServiceUser {
        public ServiceUser() {
        }

        /// <summary>
        /// Takes only the user name from authUser; a null authUser leaves Username null, and every
        /// other property is left for the caller to set.
        /// </summary>
        public ServiceUser(ApplicationUser authUser) {

            if (authUser != null)
                Username = authUser.UserName;
        }

        public IEnumerable<string> Claims { get; set; }
        public IEnumerable<string> Flags { get; set; }
        public string Username { get; set; }
        public string Message { get; set; }
        public bool IsLiveshare { get; set; }
        public bool IsUser { get; set; }
        public bool IsRoot { get; set; }
        public LicenseStatusMode LicenseMode { get; set; }
    }
}
