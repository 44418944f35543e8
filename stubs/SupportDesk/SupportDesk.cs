// Stand-in for the maker's support-ticket service (a server that can't be had): nothing leaves
// this machine; each ticket it is sent is written as a text file to the folder the program gives it.
using System;
using System.IO;
using System.Text;

namespace SupportDesk
{
    public class SupportTicketService
    {
        public SupportTicketService(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; }

        /// <summary>
        /// Writes the ticket and returns the path of its file.
        /// </summary>
        public string Submit(string name, string email, string problemStatement, string log)
        {
            Directory.CreateDirectory(Folder);
            var path = Path.Combine(Folder, "ticket-" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".txt");
            var text = new StringBuilder()
                .Append("Name: ").Append(name).Append('\n')
                .Append("E-mail: ").Append(email).Append('\n')
                .Append("Problem: ").Append(problemStatement).Append('\n')
                .Append('\n').Append(log).Append('\n');
            File.WriteAllText(path, text.ToString());
            return path;
        }
    }
}
