/*
 * A provider collection whose string indexer casts to SystemLogProvider, so a provider of another
 * type stored under that name throws InvalidCastException.
 */
using System.Configuration.Provider;

namespace Garlebex.Share.Logging
{
    /// <summary>
    /// 系统日志数据提供者的集合。
    /// </summary>
    public class SystemLogProviderCollection : ProviderCollection
    {
        /// <summary>
        /// 按名字获取提供者；没有这个名字时返回 null。
        /// </summary>
        public new SystemLogProvider this[string name]
        {
            get { return (SystemLogProvider)base[name]; }
        }
    }
}
