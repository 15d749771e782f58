/*
 * Maps a configuration section whose required databaseProvider element holds a collection of named
 * provider settings and the required name of the default one. Each value is read through the base
 * class's string indexer, and a missing required element or attribute makes reading the section
 * throw.
 */
using System.Configuration;

namespace Garlebex.Share.Logging
{
    /// <summary>
    /// 配置节 "systemLog"。
    /// </summary>
    public class SystemLogConfiguration : ConfigurationSection
    {
        /// <summary>
        /// 数据库提供者节。
        /// </summary>
        [ConfigurationProperty("databaseProvider", IsRequired = true)]
        public DatabaseProviderSection DatabaseProvider
        {
            get { return (DatabaseProviderSection)base["databaseProvider"]; }
        }
    }

    /// <summary>
    /// 数据库提供者：所有的提供者及默认提供者的名字。
    /// </summary>
    public class DatabaseProviderSection : ConfigurationElement
    {
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get { return (ProviderSettingsCollection)base["providers"]; }
        }

        /// <summary>
        /// Names the entry of Providers to use by default; nothing here checks that such an entry
        /// exists.
        /// </summary>
        [ConfigurationProperty("defaultProvider", IsRequired = true)]
        public string DefaultProvider
        {
            get { return (string)base["defaultProvider"]; }
        }
    }
}
