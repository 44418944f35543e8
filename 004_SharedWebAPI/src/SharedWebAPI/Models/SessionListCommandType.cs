/*
 * Enumerates session list commands: Load and Delete alias OPEN (0) and DELETE (1), EXPORT is 2 and
 * Refresh is 3.
 */
namespace SharedWebAPI.Models
{
    using MetaUI;

    public enum SessionListCommandType
    {
        OPEN,
        DELETE,
        EXPORT,
        Load = OPEN,
        Delete = DELETE,
        Refresh = 3
    }
}
