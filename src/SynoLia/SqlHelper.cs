/*
 * Runs SQL Server commands, each on a connection opened for the call and closed afterwards, except
 * the reader, whose connection closes with the reader. The overloads that take a procedure name
 * and plain values first get the procedure's parameters from GetSpParameters. It asks the server
 * once per connection string and procedure and keeps the answer in a process-wide cache. It then
 * passes clones, with the values filled in, to the overloads that take SqlParameter arrays. Those
 * all go through PrepareCommand, which opens the connection and attaches the parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SynoLia
{
    /// <summary>
    /// Data access helper in the shape of the Data Access Application Block, with the members that the service calls.
    /// </summary>
    public sealed class SqlHelper
    {
        /// <summary>
        /// Shared by every thread and kept for the life of the process. It holds template
        /// parameters that are only cloned and never attached to a command, because a SqlParameter
        /// can belong to only one command's collection at a time.
        /// </summary>
        private static readonly Hashtable paramCache = Hashtable.Synchronized(new Hashtable());

        private SqlHelper() { }

        /// <summary>
        /// Pairs names and values by index: a null value is sent as DBNull, extra values are
        /// ignored, and fewer values than names throws IndexOutOfRangeException.
        /// </summary>
        public static List<SqlParameter> Set_SQL_Parameters(string[] parameterNames, object[] parameterValues)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            for (int i = 0; i < parameterNames.Length; i++)
            {
                sqlParameters.Add(new SqlParameter(parameterNames[i], parameterValues[i] ?? DBNull.Value));
            }
            return sqlParameters;
        }

        #region ExecuteNonQuery
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                SqlCommand cmd = PrepareCommand(connection, commandType, commandText, commandParameters);
                int retval = cmd.ExecuteNonQuery();
                // Detaching the parameters lets the same SqlParameter objects be added to another
                // command later; without this, a second use throws.
                cmd.Parameters.Clear();
                return retval;
            }
        }
        #endregion

        #region ExecuteDataset
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                SqlCommand cmd = PrepareCommand(connection, commandType, commandText, commandParameters);
                DataSet ds = new DataSet();
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    // Fill adds one table per result set, named Table, Table1 and so on, in the
                    // order the procedure returns them.
                    da.Fill(ds);
                }
                cmd.Parameters.Clear();
                return ds;
            }
        }

        public static DataSet ExecuteDataset(string connectionString, string spName, params object[] parameterValues)
        {
            return ExecuteDataset(connectionString, CommandType.StoredProcedure, spName, GetSpParameters(connectionString, spName, parameterValues));
        }
        #endregion

        #region ExecuteScalar
        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                SqlCommand cmd = PrepareCommand(connection, commandType, commandText, commandParameters);
                // Returns the first column of the first row: null when no row comes back, DBNull
                // when that value is NULL.
                object retval = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return retval;
            }
        }

        public static object ExecuteScalar(string connectionString, string spName, params object[] parameterValues)
        {
            return ExecuteScalar(connectionString, CommandType.StoredProcedure, spName, GetSpParameters(connectionString, spName, parameterValues));
        }
        #endregion

        #region ExecuteReader
        /// <summary>
        /// The connection is closed when the returned reader is closed.
        /// </summary>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            // Not in a using block, because the reader returned to the caller still needs the
            // connection; the connection is closed here only when preparing or executing fails.
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                SqlCommand cmd = PrepareCommand(connection, commandType, commandText, commandParameters);
                SqlDataReader dataReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return dataReader;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }
        #endregion

        #region Parameters
        private static SqlCommand PrepareCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            connection.Open();
            SqlCommand command = new SqlCommand(commandText, connection);
            command.CommandType = commandType;
            if (commandParameters != null)
            {
                command.Parameters.AddRange(commandParameters);
            }
            return command;
        }

        /// <summary>
        /// The stored procedure's own parameters (discovered once per connection string and procedure, return value left out),
        /// given the values by position.
        /// </summary>
        private static SqlParameter[] GetSpParameters(string connectionString, string spName, object[] parameterValues)
        {
            // With no values, no parameters are sent at all, and nothing is derived or cached.
            if (parameterValues == null || parameterValues.Length == 0)
            {
                return null;
            }

            // Both parts are in the key, so the same procedure name on two databases gets separate
            // entries.
            string hashKey = connectionString + ":" + spName;
            SqlParameter[] cachedParameters = (SqlParameter[])paramCache[hashKey];
            if (cachedParameters == null)
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    SqlCommand cmd = new SqlCommand(spName, connection);
                    cmd.CommandType = CommandType.StoredProcedure;
                    connection.Open();
                    SqlCommandBuilder.DeriveParameters(cmd);
                    // DeriveParameters lists @RETURN_VALUE first. Dropping it makes position 0 the
                    // procedure's first declared parameter, matching parameterValues[0].
                    cmd.Parameters.RemoveAt(0);
                    cachedParameters = new SqlParameter[cmd.Parameters.Count];
                    cmd.Parameters.CopyTo(cachedParameters, 0);
                    cmd.Parameters.Clear();
                }
                // Two threads that miss at once each derive a copy and the later store wins; both
                // copies describe the same procedure.
                paramCache[hashKey] = cachedParameters;
            }

            // For example, CityMaster_Get_Id_By_CityName is called with three values, so the
            // procedure must declare exactly three parameters besides the return value.
            if (cachedParameters.Length != parameterValues.Length)
            {
                throw new ArgumentException("Parameter count does not match Parameter Value count.");
            }

            SqlParameter[] commandParameters = new SqlParameter[cachedParameters.Length];
            for (int i = 0; i < cachedParameters.Length; i++)
            {
                commandParameters[i] = (SqlParameter)((ICloneable)cachedParameters[i]).Clone();
                commandParameters[i].Value = parameterValues[i] ?? DBNull.Value;
            }
            return commandParameters;
        }
        #endregion
    }
}
