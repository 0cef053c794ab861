/*
 * Error codes carried in the parameter objects and in MTCommonAgentException.
 */
namespace PRIRONOR.Common.AgentParams
{
    /// <summary>
    /// 错误代码
    /// </summary>
    public enum ErrorCodeEnum
    {
        /// <summary>
        /// First member, so value 0 and the default for any unset ErrorCode field.
        /// </summary>
        ERROR,
        ERROR_TASK_NO_SUPPORT,
        ERROR_TASK_IS_EXIST
    }
}
