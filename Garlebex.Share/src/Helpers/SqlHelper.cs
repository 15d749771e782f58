using System;
using System.Data;
using System.Data.SqlClient;

namespace Garlebex.Share.Helpers
{
    /// <summary>
    /// Builds SQL Server commands and their parameters.
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// Creates a command of the given type on the connection; the connection is not opened.
        /// </summary>
        public static SqlCommand PrepareCommand(string commandText, SqlConnection connection, CommandType commandType)
        {
            SqlCommand command = new SqlCommand(commandText, connection);
            command.CommandType = commandType;
            return command;
        }

        /// <summary>
        /// Adds an input parameter; a null value is sent as DBNull.
        /// </summary>
        public static void MakeInParam(SqlCommand command, string name, SqlDbType type, int size, object value)
        {
            SqlParameter parameter = command.Parameters.Add(name, type, size);
            parameter.Value = value ?? DBNull.Value;
        }

        /// <summary>
        /// Adds an output parameter, read from command.Parameters once the command has run.
        /// </summary>
        public static void MakeOutParam(SqlCommand command, string name, SqlDbType type, int size)
        {
            command.Parameters.Add(name, type, size).Direction = ParameterDirection.Output;
        }
    }
}
