/*
 * Names list kinds, numbered 0 to 3.
 */
namespace SharedWebAPI.Services
{
    public enum ListType
    {
        Summary = 0,
        Target,
        LiveShare,
        Agent,
        /// <summary>
        /// CrossServer = Agent gives both names the value 3, so a switch cannot have separate cases
        /// for them.
        /// </summary>
        CrossServer = Agent
    }
}
