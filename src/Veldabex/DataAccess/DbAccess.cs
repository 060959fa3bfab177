using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace Veldabex.DataAccess
{
    /// <summary>
    /// Runs stored procedures and queries on one connection: its own, or a caller's connection
    /// and transaction, which it leaves open.
    /// </summary>
    public class DbAccess : IDisposable
    {
        private readonly DbConnection _connection;
        private readonly DbTransaction _transaction;
        private readonly bool _ownsConnection;

        /// <summary>
        /// Uses a new connection to the database.
        /// </summary>
        public DbAccess()
        {
            _connection = (DbConnection)Database.CreateConnection();
            _ownsConnection = true;
        }

        /// <summary>
        /// Uses the caller's connection and transaction.
        /// </summary>
        public DbAccess(SqlConnection connection, SqlTransaction transaction)
        {
            _connection = connection;
            _transaction = transaction;
        }

        /// <summary>
        /// Runs a stored procedure and returns its return value.
        /// </summary>
        public int Execute(string sp, List<SqlParameter> parameters)
        {
            var returnValue = ReturnValueParameter();
            using (var command = CreateCommand(sp, CommandType.StoredProcedure, parameters.Concat(new[] { returnValue })))
            {
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }

            return (int)returnValue.Value;
        }

        /// <summary>
        /// Runs a stored procedure and returns its result sets.
        /// </summary>
        public DataSet GetDataSetRows(string sp, List<SqlParameter> parameters)
        {
            return Fill(sp, CommandType.StoredProcedure, parameters);
        }

        /// <summary>
        /// Runs a stored procedure into dataSet and returns its return value, 0 on success.
        /// </summary>
        public int GetDataSetRows(out DataSet dataSet, string sp, List<SqlParameter> parameters)
        {
            var returnValue = ReturnValueParameter();
            dataSet = Fill(sp, CommandType.StoredProcedure, parameters.Concat(new[] { returnValue }));
            return (int)returnValue.Value;
        }

        /// <summary>
        /// Runs an SQL query and returns its result sets.
        /// </summary>
        public DataSet GetDataSetRows(string sql)
        {
            return Fill(sql, CommandType.Text, Enumerable.Empty<SqlParameter>());
        }

        /// <summary>
        /// Runs a stored procedure and returns a reader over its rows.
        /// </summary>
        public IDataReader GetDataRows(string sp, List<SqlParameter> parameters)
        {
            return CreateCommand(sp, CommandType.StoredProcedure, parameters).ExecuteReader();
        }

        /// <summary>
        /// Closes the connection, unless it is the caller's.
        /// </summary>
        public void CloseConnection()
        {
            if (_ownsConnection)
            {
                _connection.Close();
            }
        }

        /// <summary>
        /// Closes the connection, unless it is the caller's.
        /// </summary>
        public void Dispose()
        {
            CloseConnection();
        }

        private static SqlParameter ReturnValueParameter()
        {
            return new SqlParameter("@ReturnValue", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue };
        }

        private DataSet Fill(string text, CommandType commandType, IEnumerable<SqlParameter> parameters)
        {
            var dataSet = new DataSet();
            using (var command = CreateCommand(text, commandType, parameters))
            {
                DbDataAdapter adapter = DbProviderFactories.GetFactory(_connection).CreateDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(dataSet);
                command.Parameters.Clear();
            }

            return dataSet;
        }

        private DbCommand CreateCommand(string text, CommandType commandType, IEnumerable<SqlParameter> parameters)
        {
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }

            DbCommand command = _connection.CreateCommand();
            command.CommandText = text;
            command.CommandType = commandType;
            command.CommandTimeout = Database.CommandTimeout;
            command.Transaction = _transaction;
            foreach (var parameter in parameters)
            {
                command.Parameters.Add(parameter);
            }

            return command;
        }
    }
}
