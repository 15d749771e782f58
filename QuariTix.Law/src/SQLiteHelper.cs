/*
 * Static wrappers that run SQL text against SQLite for non-queries, scalars, readers, data sets
 * and pages of rows. Each group has short overloads that fill in CommandType.Text or a null
 * parameter array and end in one overload that does the work. Overloads taking a connection string
 * create the connection; the non-query, scalar and data set ones close it before returning, while
 * the reader ones hand it to the returned reader, which closes it when disposed. Non-queries alone
 * run in a transaction, committed on success and rolled back when execution throws.
 */
#region Using Directives

using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

#endregion

namespace QuariTix.Law {
	/// <summary>
	/// Holds no state; each call works only on the connection it creates or is given.
	/// </summary>
	internal class SQLiteHelper {
		#region ExecuteNonQuery

		/// <param name="connectionString">一个有效的连接字符串</param>
		/// <param name="commandText">
		/// T-SQL语句 such as Select * from Product where productID=@productID
		/// or存储过程的名称 such as PorcProductInsert
		/// </param>
		/// <param name="commandType">枚举CommandType</param>
		/// <param name="cmdParms">SqliteParameter参数数组</param>
		/// <returns>Int,表示影响的行数</returns>
		public static int ExecuteNonQuery(string connectionString,
		                                  string     commandText,
		                                  CommandType commandType,
		                                  params SqliteParameter[] cmdParms) {
			using (var conn = new SqliteConnection(connectionString)) {
				return ExecuteNonQuery(conn, commandText, commandType, cmdParms);
			}
		}

		public static int ExecuteNonQuery(string connectionString, string commandText, params SqliteParameter[] cmdParms) {
			return ExecuteNonQuery(connectionString, commandText, CommandType.Text, cmdParms);
		}

		public static int ExecuteNonQuery(string connectionString, string commandText) {
			// The null binds to the params array, leaving cmdParms null, so PrepareCommand adds no
			// parameters.
			return ExecuteNonQuery(connectionString, commandText, null);
		}

		public static int ExecuteNonQuery(SqliteConnection conn, string commandText) {
			return ExecuteNonQuery(conn, commandText, null);
		}

		public static int ExecuteNonQuery(SqliteConnection conn, string commandText, params SqliteParameter[] cmdParms) {
			return ExecuteNonQuery(conn, commandText, CommandType.Text, cmdParms);
		}

		/// <summary>
		/// Opens conn when it is not open and does not close it afterwards; the command runs in a
		/// ReadCommitted transaction that is committed before the affected-row count is returned.
		/// </summary>
		public static int ExecuteNonQuery(SqliteConnection           conn,
		                                  string commandText,
		                                  CommandType commandType,
		                                  params SqliteParameter[] cmdParms) {
			var cmd   = new SqliteCommand();
			SqliteTransaction trans = null;
			// Passing true makes PrepareCommand begin the transaction, so trans is set before
			// Commit or Rollback uses it.
			PrepareCommand(cmd, conn, ref trans, true, commandType, commandText, cmdParms);
			try {
				var val = cmd.ExecuteNonQuery();
				trans.Commit();
				return val;
			} catch {
				// Undoes the statement's changes before the exception reaches the caller.
				trans.Rollback();
				throw;
			}
		}
		#endregion

		#region ExecuteScalar

		public static object ExecuteScalar(string    connectionString,
		                                   string    commandText,
		                                   CommandType commandType,
		                                   params SqliteParameter[] paras) {
			using (var conn = new SqliteConnection(connectionString)) {
				return ExecuteScalar(conn, commandText, commandType, paras);
			}
		}

		public static object ExecuteScalar(string    connectionString,
		                                   string    commandText,
		                                   params SqliteParameter[] paras) {
			return ExecuteScalar(connectionString, commandText, CommandType.Text, paras);
		}

		public static object ExecuteScalar(string connectionString, string commandText) {
			return ExecuteScalar(connectionString, commandText, null);
		}

		public static object ExecuteScalar(SqliteConnection conn, string commandText) {
			return ExecuteScalar(conn, commandText, null);
		}

		public static object ExecuteScalar(SqliteConnection conn, string commandText, params SqliteParameter[] paras) {
			return ExecuteScalar(conn, commandText, CommandType.Text, paras);
		}

		/// <summary>
		/// Opens conn only when it is closed, and closes it in every case once the value is read,
		/// even if the caller passed it in open; the result is the first column of the first row
		/// returned.
		/// </summary>
		public static object ExecuteScalar(SqliteConnection conn, string commandText, CommandType commandType, params SqliteParameter[] paras) {
			var cmd = new SqliteCommand(commandText, conn) { CommandType = commandType };
			if (paras != null) {
				foreach (var parameter in paras) {
					cmd.Parameters.Add(parameter);
				}
			}
			if (conn.State == ConnectionState.Closed) conn.Open();
			try{
				return cmd.ExecuteScalar();
			} finally {
				conn.Close();
			}
		}
		#endregion

		#region ExecuteReader

		/// <summary>
		/// The connection is opened here; if the command cannot be built or run it is closed before
		/// the exception is rethrown, and otherwise the returned reader owns it.
		/// </summary>
		public static SqliteDataReader ExecuteReader(string    connectionString,
		                                             string    commandText,
		                                             CommandType commandType,
		                                             params SqliteParameter[] paras) {
			var conn = new SqliteConnection(connectionString);
			try {
				conn.Open();
				return ExecuteReader(conn, commandText, commandType, paras);
			} catch {
				conn.Close(); throw;
			}
		}

		public static SqliteDataReader ExecuteReader(string    connectionString,
		                                             string    commandText,
		                                             params SqliteParameter[] paras) {
			return ExecuteReader(connectionString, commandText, CommandType.Text, paras);
		}

		/// <summary>
		/// Same as the overload above without parameters, but typed as DbDataReader, which is what
		/// SelectPaging receives.
		/// </summary>
		public static DbDataReader ExecuteReader(string connectionString, string commandText) {
			return ExecuteReader(connectionString, commandText, null);
		}

		public static SqliteDataReader ExecuteReader(SqliteConnection conn, string commandText) {
			return ExecuteReader(conn, commandText, CommandType.Text);
		}

		public static SqliteDataReader ExecuteReader(SqliteConnection conn, string commandText, CommandType commandType) {
			return ExecuteReader(conn, commandText, commandType, null);
		}

		public static SqliteDataReader ExecuteReader(SqliteConnection             conn,
		                                             string commandText,
		                                             CommandType  commandType,
		                                             params SqliteParameter[] paras) {
			var cmd = new SqliteCommand(commandText, conn) { CommandType = commandType };
			if (paras != null) {
				foreach (var parameter in paras) {
					cmd.Parameters.Add(parameter);
				}
			}
			if (conn.State == ConnectionState.Closed) conn.Open();
				// CloseConnection ties the connection's life to the reader: disposing the reader
				// closes conn, so callers must dispose every reader they get.
				return cmd.ExecuteReader(CommandBehavior.CloseConnection);
		}
		#endregion

		#region ExecuteDataSet

		/// <summary>
		/// The adapter fills one table per result set into a new DataSet; the connection is closed
		/// in every case before the set is returned.
		/// </summary>
		public static DataSet ExecuteDataSet(string connectionString,
		                                     string    commandText,
		                                     CommandType commandType,
		                                     params SqliteParameter[] paras) {
			var conn = new SqliteConnection(connectionString);
			var cmd = new SqliteCommand(commandText, conn) { CommandType = commandType };
			if (paras != null) {
				foreach (var parameter in paras) {
					cmd.Parameters.Add(parameter);
				}
			}
			try {
				conn.Open();
				var da = new SqliteDataAdapter(cmd);
				var ds = new DataSet();
				da.Fill(ds);
				return ds;
			} finally {
				conn.Close();
			}
		}

		public static DataSet ExecuteDataSet(string    connectionString,
		                                     string    commandText,
		                                     params SqliteParameter[] paras) {
			return ExecuteDataSet(connectionString, commandText, CommandType.Text, paras);
		}

		public static DataSet ExecuteDataSet(string connectionString, string commandText) {
			return ExecuteDataSet(connectionString, commandText, CommandType.Text, null); 
		}
		#endregion

		#region SelectPaging
			/// <summary>
			/// Fills a DataTable with one page of rows, with currentIndex counting from 1. filter
			/// and order go into the SQL text as they are, so filter must be a valid where
			/// condition, such as 1=1 to select all rows.
			/// </summary>
			public static DataTable SelectPaging(string     connectionString,
		                                      string     tableName,
		                                      string     columns,
		                                      string     filter,
		                                      string     order,
		                                      int        pageSize,
		                                      int        currentIndex,
		                                      out int    count) {
				var dt = new DataTable();
				// count covers the rows that filter selects, over all pages.
				count = System.Convert.ToInt32(
					ExecuteScalar(connectionString, "select count(*) from " +  tableName + " where " + filter)
				);
				// Example: pageSize 20 and currentIndex 3 give start 40, so the query skips 40
				// rows and returns rows 41 to 60; currentIndex 1 gives offset 0.
				var start = (currentIndex - 1) * pageSize;
				var sql = "select " + columns + " from " + tableName + " where " + filter + " order by " + order + " limit " + pageSize + " offset " + start + " ";
				// Disposing the reader in finally closes the connection this call opened, also
				// when Load throws.
				var reader = ExecuteReader(connectionString, sql);
				try {
					if (reader !=  null) dt.Load(reader);
				} finally {
					if (reader != null)reader.Dispose();
				}
				return dt;
			}
		#endregion

		#region private utility methods
		/// <summary>
		/// Opens conn if needed, points cmd at it with the given text and type, begins a
		/// ReadCommitted transaction when useTrans is true, then adds each parameter, with a null
		/// array adding none. trans is written through ref so the caller can commit or roll back.
		/// </summary>
		private static void PrepareCommand(SqliteCommand cmd,
		                                   SqliteConnection conn,
		                                   ref SqliteTransaction trans,
		                                   bool useTrans,
		                                   CommandType cmdType,
		                                   string cmdText,
		                                   params SqliteParameter[] cmdParms) {
			if (conn.State != ConnectionState.Open) conn.Open();
			cmd.Connection = conn;
			cmd.CommandText = cmdText;
			if (useTrans) {
				trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);
				cmd.Transaction = trans;
			}
			cmd.CommandType = cmdType;
			if (cmdParms != null) {
				foreach (var parameter in cmdParms) {
					cmd.Parameters.Add(parameter);
				}
			}
		}
		#endregion
	}
}
