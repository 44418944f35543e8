namespace SelfHostedWebAPI.Identity
{
    /// <summary>
    /// Texts the user endpoints answer with.
    /// </summary>
    public static class Messages
    {
        public const string Deleted = "Deleted";
        public const string EMailSent = "EMailSent";
        public const string RootNotDeleted = "RootNotDeleted";
    }
}
