using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace App.Batching
{
    /// <summary>
    /// One SQLite statement with its parameters. A query gives its text through GetStatementText,
    /// GetDeleteText or GetUpdateText and adds its parameters in AddParameters; Prepare builds the
    /// command on a connection, Execute runs it.
    /// </summary>
    public abstract class SqliteQueryBase : IDisposable
    {
        private SqliteCommand command;

        public SqliteCommand Command => command;

        public void Prepare(SqliteConnection connection)
        {
            Dispose();
            Reset();
            command = connection.CreateCommand();
            command.CommandText = GetStatementText() ?? GetDeleteText() ?? GetUpdateText();
            Initialize();
            AddParameters();
        }

        public int Execute()
        {
            if (command == null)
                throw new ChainedException(nameof(Prepare));
            return command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            command?.Dispose();
            command = null;
        }

        protected virtual void Reset()
        {
        }

        protected virtual void Initialize()
        {
        }

        protected virtual string GetStatementText() => null;

        protected virtual string GetDeleteText() => null;

        protected virtual string GetUpdateText() => null;

        protected virtual void AddParameters()
        {
        }

        protected SqliteParameter CreateParameter(string name, DbType type)
        {
            SqliteParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            command.Parameters.Add(parameter);
            return parameter;
        }
    }
}
