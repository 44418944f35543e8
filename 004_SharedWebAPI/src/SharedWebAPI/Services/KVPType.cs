/*
 * Defines three values: Account at 0, then User 1, AccountAndUser 2.
 */
namespace SharedWebAPI.Services
{
    public enum KVPType
    {
        Account = 0,
        User,
        AccountAndUser
    }
}
