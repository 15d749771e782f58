/*
 * Stores and reads system log records in SQL Server through stored procedures. Initialize must run
 * before anything else: it reads the application name and connection string name from the provider
 * settings, resolves the connection string from the connectionStrings section, and rejects any
 * setting left unread. Each data method then opens its own connection from that string, builds a
 * stored-procedure command through SqlHelper, binds parameters, executes, and lets the using block
 * close the connection. Rows that come back are turned into SystemLog objects by the base class's
 * PopulateSystemLog.
 */
using System;
using System.Configuration.Provider;
using System.Data.SqlClient;
using Garlebex.Share.Helpers;
using System.Data;
using System.Collections.Specialized;
using System.Configuration;
using System.Collections.Generic;

namespace Garlebex.Share.Logging
{
    /// <summary>
    /// SQL Server 数据库的系统日志数据提供者。
    /// </summary>
    public class SqlSystemLogProvider : SystemLogProvider
    {
        private string applicationName;         // 应用程序的名字。
        /// <summary>
        /// Filled only by Initialize from the named configuration entry; the ConnectionString
        /// property exposes it read-only, and every data method connects with it.
        /// </summary>
        private string connectionString;        // 数据库连接字符串。
        private string connectionStringName;    // 配置文件中的连接字符串名。

        /// <summary>
        /// 获取或设置应用程序的名字。
        /// </summary>
        public override string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value; }
        }

        /// <summary>
        /// 获取或设置配置文件中的数据库连接字符串名。
        /// </summary>
        public string ConnectionStringName
        {
            get { return connectionStringName; }
            set { connectionStringName = value; }
        }

        /// <summary>
        /// 获取设置的数据库连接字符串。
        /// </summary>
        public string ConnectionString
        {
            get { return connectionString; }
        }

        /// <summary>
        /// 初始化提供者。
        /// </summary>
        /// <param name="name">提供者名字。</param>
        /// <param name="config">配置属性。</param>
        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            if (string.IsNullOrEmpty(name))
                name = "SqlSystemLogProvider";

            // Remove comes before Add because NameValueCollection.Add on an existing key appends a
            // second value instead of replacing it.
            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "SQL SystemLog provider");
            }

            base.Initialize(name, config);

            // 初始化 ApplicationName 属性
            applicationName = config["applicationName"];
            // Without an applicationName setting the provider uses "/", so a configuration with
            // only connectionStringName still initializes.
            if (string.IsNullOrEmpty(applicationName))
                applicationName = "/";
            // Each setting this provider reads is removed after use, so the check at the end sees
            // only settings it does not understand.
            config.Remove("applicationName");

            // 初始化 connectionString 属性
            connectionStringName = config["connectionStringName"];
            if (string.IsNullOrEmpty(connectionStringName))
                throw new ProviderException("Empty or missing connectionStringName");
            config.Remove("connectionStringName");

            // The name must match a connectionStrings entry; a missing entry and an entry with an
            // empty value both stop initialization with a ProviderException.
            if (ConfigurationManager.ConnectionStrings[connectionStringName] == null)
                throw new ProviderException("Missing connection string");

            connectionString =
                ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;

            if (string.IsNullOrEmpty(connectionString))
                throw new ProviderException("Empty connection string");

            // 检查配置的属性中是否存在不能识别的属性
            if (config.Count > 0)
            {
                // Only the first leftover key is reported. For example, settings holding
                // connectionStringName and timeout leave only timeout here, and the message reads
                // "Unrecognized attribute: timeout".
                string attribUnrecognized = config.GetKey(0);
                if (!string.IsNullOrEmpty(attribUnrecognized))
                    throw new ProviderException("Unrecognized attribute: " + attribUnrecognized);
            }
        }

        /// <summary>
        /// 向数据库中插入系统日志。
        /// </summary>
        /// <param name="eventLog">系统日志实例。</param>
        public override void InsertSystemLog(SystemLog eventLog)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                SqlCommand command = SqlHelper.PrepareCommand("SystemLog_Insert", connection,
                    CommandType.StoredProcedure);

                // Each value is bound to a named parameter of SystemLog_Insert with the SQL type
                // and length shown, so the names must match the parameters the procedure declares.
                SqlHelper.MakeInParam(command, "@Category", SqlDbType.NVarChar, 20, eventLog.Category);
                SqlHelper.MakeInParam(command, "@Content", SqlDbType.NVarChar, 200, eventLog.Content);
                SqlHelper.MakeInParam(command, "@MachineName", SqlDbType.NVarChar, 50, eventLog.MachineName);
                SqlHelper.MakeInParam(command, "@Source", SqlDbType.NVarChar, 50, eventLog.Source);
                SqlHelper.MakeInParam(command, "@Time", SqlDbType.DateTime, 8, eventLog.Time);
                SqlHelper.MakeInParam(command, "@Type", SqlDbType.Int, 1, eventLog.Type);
                SqlHelper.MakeOutParam(command, "@ID", SqlDbType.Int, 4);

                // The connection opens only after the command is fully built, and the using block
                // closes it on return or on an exception from ExecuteNonQuery.
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 按特定日期从数据库中获取系统日志。
        /// </summary>
        /// <param name="date">日期。</param>
        /// <param name="pageIndex">当前读取的记录所在的页数。</param>
        /// <param name="pageSize">每页记录的行数。</param>
        /// <param name="getRowCount">是否获取符合查询条件的记录总数。</param>
        /// <param name="rowCount">返回的符合查询条件的记录的总行数。</param>
        /// <returns>系统日志数组。</returns>
        public override SystemLog[] GetSystemLogs(DateTime date, int pageIndex, int pageSize, bool getRowCount, out int rowCount)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                SqlCommand command = SqlHelper.PrepareCommand("SystemLog_GetSystemLogList", connection,
                    CommandType.StoredProcedure);

                // Paging is done by the stored procedure: pageIndex and pageSize are passed
                // through unchanged, and only the rows it returns for that page are read.
                SqlHelper.MakeInParam(command, "@PageIndex", SqlDbType.Int, 4, pageIndex);
                SqlHelper.MakeInParam(command, "@PageSize", SqlDbType.Int, 4, pageSize);
                // The window covers one whole day, from midnight to the last SQL datetime tick
                // before the next midnight, e.g. D 00:00:00.000 through D 23:59:59.997 (.999 would
                // round up to the next midnight). The time part of date is ignored.
                SqlHelper.MakeInParam(command, "@BeginTime", SqlDbType.DateTime, 8, date.Date);
                SqlHelper.MakeInParam(command, "@EndTime", SqlDbType.DateTime, 8, date.Date.AddDays(1).AddMilliseconds(-3));
                // The flag tells the procedure whether to compute the total; @RowCount and
                // @PageCount are output parameters it fills in.
                SqlHelper.MakeInParam(command, "@IsGetRowCount", SqlDbType.Bit, 1, getRowCount);
                SqlHelper.MakeOutParam(command, "@RowCount", SqlDbType.Int, 4);
                SqlHelper.MakeOutParam(command, "@PageCount", SqlDbType.Int, 4);

                List<SystemLog> systemLogs = new List<SystemLog>();

                connection.Open();
                using (IDataReader reader = command.ExecuteReader())
                {
                    // PopulateSystemLog maps each row, so the result set must carry the ID,
                    // Source, Type, Time, MachineName, Category and Content columns.
                    while (reader.Read())
                        systemLogs.Add(PopulateSystemLog(reader));
                }

                // Output parameters are read only after the reader is disposed, because SQL Server
                // sends them after the result set. When getRowCount is false, rowCount is set to 0
                // without reading @RowCount.
                if (getRowCount)
                    rowCount = (int)command.Parameters["@RowCount"].Value;
                else
                    rowCount = 0;

                return systemLogs.ToArray();
            }
        }

        /// <summary>
        /// 删除旧的系统日志。
        /// </summary>
        /// <param name="cutoffDate">被删除的记录截止日期。</param>
        public override void DeleteOldSystemLog(DateTime cutoffDate)
        {
            // Which rows count as old relative to cutoffDate is decided inside
            // SystemLog_DeleteOldSystemLog; cutoffDate is passed with its time of day intact.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                SqlCommand command = SqlHelper.PrepareCommand("SystemLog_DeleteOldSystemLog", connection,
                    CommandType.StoredProcedure);

                SqlHelper.MakeInParam(command, "@CutoffDate", SqlDbType.DateTime, 8, cutoffDate);

                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 获取指定月份中有日志存在的日期。
        /// </summary>
        /// <param name="month">月份</param>
        /// <returns>返回存在的日期数组。</returns>
        public override DateTime[] GetExistLogDates(DateTime month)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                SqlCommand command = SqlHelper.PrepareCommand("SystemLog_GetExistLogDates", connection,
                    CommandType.StoredProcedure);

                // Only the year and month are used, so any day or time within the month maps to
                // the 1st at midnight.
                DateTime firstDayOfMonth = new DateTime(month.Year, month.Month, 1);
                // Last instant of the month is the last SQL datetime tick before the next month,
                // e.g. the 28th at 23:59:59.997 for a 28-day month. The day and time of month are
                // ignored.
                DateTime lastDayOfMonth = firstDayOfMonth.AddMonths(1).AddMilliseconds(-3);

                SqlHelper.MakeInParam(command, "@BeginTime", SqlDbType.DateTime, 8, firstDayOfMonth);
                SqlHelper.MakeInParam(command, "@EndTime", SqlDbType.DateTime, 8, lastDayOfMonth);

                List<DateTime> list = new List<DateTime>();

                connection.Open();
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The procedure returns a day-of-month number in a column named Time,
                        // which is rebuilt as midnight of that day in the requested month; for
                        // example, 15 becomes the 15th at 00:00.
                        DateTime date = new DateTime(month.Year, month.Month, (int)reader["Time"]);
                        list.Add(date);
                    }
                }

                return list.ToArray();
            }
        }
    }
}
