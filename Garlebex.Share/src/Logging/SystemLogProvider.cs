/*
 * Defines the abstract contract for system log storage, together with a shared, lazily built
 * registry of the concrete providers listed in configuration. Reading Instance or Providers calls
 * LoadProviders, which on first use reads the systemLog section, creates every configured provider
 * and picks the default one by name; later reads return the cached objects. Concrete providers
 * implement the four data methods and reuse PopulateSystemLog to turn reader rows into SystemLog
 * objects.
 */
using System;
using System.Configuration;
using System.Configuration.Provider;
using System.Web.Configuration;
using System.Data;

namespace Garlebex.Share.Logging
{
    /// <summary>
    /// 系统日志数据提供者的基类。
    /// </summary>
    public abstract class SystemLogProvider : ProviderBase
    {
        /// <summary>
        /// The default provider, which also serves as the loaded flag: once it is non-null,
        /// LoadProviders returns without doing anything.
        /// </summary>
        private static SystemLogProvider instance = null;
        private static SystemLogProviderCollection providers = null;
        /// <summary>
        /// A private lock, so that concurrent first readers of Instance or Providers build the
        /// collection only once.
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// 获取应用程序的名字。
        /// </summary>
        public abstract string ApplicationName
        {
            get;
            set;
        }

        /// <summary>
        /// 向数据库中插入系统日志。
        /// </summary>
        /// <param name="eventLog">系统日志实例。</param>
        public abstract void InsertSystemLog(SystemLog eventLog);

        /// <summary>
        /// 按特定日期和分页分次从数据库中获取系统日志。
        /// </summary>
        /// <param name="date">日期。</param>
        /// <param name="pageIndex">当前读取的记录所在的页数。</param>
        /// <param name="pageSize">每页记录的行数。</param>
        /// <param name="getRowCount">是否获取符合查询条件的记录总数。</param>
        /// <param name="rowCount">返回的符合查询条件的记录的总行数。</param>
        /// <returns>系统日志数组。</returns>
        public abstract SystemLog[] GetSystemLogs(DateTime date, int pageIndex, int pageSize, bool getRowCount, out int rowCount);

        /// <summary>
        /// 获取指定月份中有日志存在的日期。
        /// </summary>
        /// <param name="month">月份</param>
        /// <returns>返回存在的日期数组。</returns>
        public abstract DateTime[] GetExistLogDates(DateTime month);

        /// <summary>
        /// 删除旧的系统日志。
        /// </summary>
        /// <param name="cutoffDate">被删除的记录截止日期。</param>
        public abstract void DeleteOldSystemLog(DateTime cutoffDate);

        /// <summary>
        /// 获取系统日志数据提供者的单件实例。
        /// </summary>
        public static SystemLogProvider Instance
        {
            get
            {
                // Loading happens on first access. If it throws, instance stays null and the next
                // access retries the whole load.
                LoadProviders();
                return instance;
            }
        }

        /// <summary>
        /// 获取所有系统日志数据提供者的集合。
        /// </summary>
        public static SystemLogProviderCollection Providers
        {
            get
            {
                LoadProviders();
                return providers;
            }
        }

        // 从配置文件中加载并实例化所有的数据提供者
        private static void LoadProviders()
        {
            // 双检锁
            if (instance == null)
            {
                lock (lockObject)
                {
                    // 再次检查 Instance 是否已被实例化
                    if (instance == null)
                    {
                        // 从 Web.config 载入配置节
                        SystemLogConfiguration configSection =
                            ConfigurationManager.GetSection("systemLog")
                                as SystemLogConfiguration;

                        // 获取数据库提供者节
                        DatabaseProviderSection dataProviders;
                        dataProviders = configSection.DatabaseProvider;
                        // 实例化所有的配置的提供者
                        providers = new SystemLogProviderCollection();
                        // InstantiateProviders creates each configured provider, calls its
                        // Initialize with its own settings, and adds it to the collection; it
                        // rejects a configured type that does not derive from SystemLogProvider.
                        ProvidersHelper.InstantiateProviders(dataProviders.Providers, providers, typeof(SystemLogProvider));

                        // 设置默认的提供者
                        instance = providers[dataProviders.DefaultProvider];

                        // The default is looked up by name in the collection just built, so a
                        // DefaultProvider that names no configured provider leaves instance null
                        // and ends the load with this exception.
                        if (instance == null)
                            throw new ProviderException("加载默认的系统日志数据提供者失败。");
                    }
                }
            }
        }

        /// <summary>
        /// 把数据读取器当前行的数据转换为系统日志对象。
        /// </summary>
        /// <param name="reader">数据读取器。</param>
        /// <returns>系统日志。</returns>
        protected SystemLog PopulateSystemLog(IDataReader reader)
        {
            // Each column is cast directly, so the reader must return exactly these CLR types;
            // Type is stored as an int and cast to SystemLogType.
            return new SystemLog
            {
                ID = (int)reader["ID"],
                Source = (string)reader["Source"],
                Type = (SystemLogType)reader["Type"],
                Time = (DateTime)reader["Time"],
                MachineName = (string)reader["MachineName"],
                Category = (string)reader["Category"],
                Content = (string)reader["Content"]
            };
        }
    }
}
