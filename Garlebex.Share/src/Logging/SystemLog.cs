/*
 * A plain record of one system-log entry with a three-valued Type; the example fills one without
 * ID, and entries read back from GetSystemLogs carry their ID.
 */
using System;

namespace Garlebex.Share.Logging
{
    /// <summary>
    /// 系统日志的类型。
    /// </summary>
    public enum SystemLogType
    {
        Information = 0,
        Warning = 1,
        Error = 2
    }

    /// <summary>
    /// 一条系统日志。
    /// </summary>
    public class SystemLog
    {
        public int ID { get; set; }
        public string Source { get; set; }
        public SystemLogType Type { get; set; }
        public DateTime Time { get; set; }
        public string MachineName { get; set; }
        public string Category { get; set; }
        public string Content { get; set; }
    }
}
