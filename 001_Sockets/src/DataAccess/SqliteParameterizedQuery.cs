/*
 * Subclasses the shared query base to supply statement text and two typed parameters.
 */
using Sockets;
using System;
using Microsoft.Data.Sqlite;

namespace DataAccess
{
    public class SqliteParameterizedQuery : App.Batching.SqliteQueryBase
    {
        /// <summary>
        /// Both fields stay null until AddParameters runs, so the getters return null before then.
        /// </summary>
        private SqliteParameter firstParameter, secondParameter;
        public SqliteParameter GetFirstParameter() => firstParameter;
        public void SetFirstParameter(SqliteParameter parameter) { firstParameter = parameter; }
        public SqliteParameter GetSecondParameter() => secondParameter;
        public void SetSecondParameter(SqliteParameter parameter) { secondParameter = parameter; }
        protected override string GetStatementText() => StringResources.ParameterizedQueryText();
        /// <summary>
        /// Creates the first parameter as Int64 and the second as String from the StringResources
        /// names, and stores each through its setter so callers can fetch and fill them later.
        /// </summary>
        protected override void AddParameters()
        {
            SetFirstParameter(CreateParameter(StringResources.FirstParameterName(), System.Data.DbType.Int64));
            SetSecondParameter(CreateParameter(StringResources.SecondParameterName(), System.Data.DbType.String));
        }
    }
}
