using System;

namespace Seldevel.Model
{
    public enum CommentAction
    {
        Insert,
        Update,
        Delete
    }

    /// <summary>
    /// A comment on a session. Each field is read by its method without arguments and set by the
    /// same method with one; Text() holds the comment's text.
    /// </summary>
    public class CommentRecord
    {
        long _Id;
        string _Text;
        DateTime _Date;
        bool _IsPublic;

        public long Id() { return _Id; }

        public void Id(long value) { _Id = value; }

        public string Text() { return _Text; }

        public void Text(string value) { _Text = value; }

        public DateTime Date() { return _Date; }

        public void Date(DateTime value) { _Date = value; }

        public bool IsPublic() { return _IsPublic; }

        public void IsPublic(bool value) { _IsPublic = value; }

        public CommentRecord Copy()
        {
            return (CommentRecord)MemberwiseClone();
        }
    }
}
