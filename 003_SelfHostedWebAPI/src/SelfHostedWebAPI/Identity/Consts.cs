namespace SelfHostedWebAPI.Identity
{
    public static class Consts
    {
        /// <summary>
        /// The authentication type of a browser signed in by a LiveShare link's cookie: the
        /// AuthenticationType of the LiveShare handler's identity.
        /// </summary>
        public static readonly string SharedAccessAuthentication = StringStore.StringTable.GetString0();

        /// <summary>
        /// The authentication type of a caller let in without signing in (sign-in not required);
        /// it must equal the AuthenticationType of the no-authentication handler's identity.
        /// </summary>
        public const string CommandLineAccessAuthentication = "NoAuthentication";

        /// <summary>
        /// The claim type holding the ids of the summaries a user can see, batched in one value.
        /// </summary>
        public const string SummariesClaim = "Summaries";
    }
}
