/*
 * Task states carried in the IO and task parameter objects.
 */
namespace PRIRONOR.Common.AgentParams
{
    /// <summary>
    /// 任务状态
    /// </summary>
    public enum TaskStatusEnum
    {
        /// <summary>
        /// Value 0, so an unset TaskStatus field reads as WAITING.
        /// </summary>
        WAITING,
        EXECUTING,
        COMPLETED,
        PENDING,
        ERROR
    }
}
