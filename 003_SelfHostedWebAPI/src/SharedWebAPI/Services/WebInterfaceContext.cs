using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using SharedWebAPI.Models;
using SelfHostedWebMigrations.Models;

namespace SharedWebAPI.Services
{
    /// <summary>
    /// The web program's own database (SQLite in the data folder): the users and their claims,
    /// the LiveShare links with their history, and the session comments.
    /// </summary>
    public class WebInterfaceContext : IdentityDbContext<ApplicationUser>
    {
        public WebInterfaceContext(DbContextOptions<WebInterfaceContext> options) : base(options)
        {
        }

        public DbSet<LiveShareLink> LiveShareLinks { get; set; }
        public DbSet<LiveShareHistory> LiveShareHistory { get; set; }
        public DbSet<Comment> Comments { get; set; }
    }
}
