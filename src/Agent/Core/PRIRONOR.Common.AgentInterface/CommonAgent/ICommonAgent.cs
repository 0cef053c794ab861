/*
 * Extends the base component contract with the agent's name, config file, running flags and the
 * running task ID kept per task type.
 */
using System;
using System.Collections.Generic;

namespace PRIRONOR.Common.AgentInterface.CommonAgent
{
    /// <summary>
    /// 计量测试核心
    /// </summary>
    public interface ICommonAgent : IBaseComponent
    {
        String ComponentName { get; }

        Boolean RunningTask { get; }

        Boolean Running { get; }

        String ConfigFile { get; }

        /// <summary>
        /// 正在运行的任务ID，按任务类型
        /// </summary>
        Dictionary<Int32, String> RunningTasks { get; }
    }
}
