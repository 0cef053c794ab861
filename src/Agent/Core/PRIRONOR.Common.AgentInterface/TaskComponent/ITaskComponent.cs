/*
 * Contract for a component that executes tasks, identified by an integer TaskType like the
 * TaskType fields of the parameter classes.
 */
using System;
using PRIRONOR.Common.AgentParams;

namespace PRIRONOR.Common.AgentInterface.TaskComponent
{
    /// <summary>
    /// 测试组件
    /// </summary>
    public interface ITaskComponent : IBaseComponent
    {
        Int32 TaskType { get; }

        /// <summary>
        /// 执行任务
        /// </summary>
        void ExecuteTask(CommonAgentIOParams e);
    }
}
