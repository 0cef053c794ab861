/*
 * Severity written in brackets in each log line, using the enum name such as Info.
 */
namespace PRIRONOR.Framework.LogManager
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Error
    }
}
