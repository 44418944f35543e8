/*
 * Carries a session-list command: its type, the IDs it acts on and a ping server id.
 */
namespace SharedWebAPI.Models {
    public class SessionListCommand {
        public SessionListCommandType Type { get; set; }
        public string[] IDs { get; set; }
        public int PingServerId { get; set; }
    }
}
