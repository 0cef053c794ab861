using PRIRONOR.Common.AgentParams;

namespace PRIRONOR.Common.AgentInterface
{
    /// <summary>
    /// 任务等待
    /// </summary>
    public class TaskWaitingEvent : AgentEvent<CommonAgentIOParams> { }

    /// <summary>
    /// 任务开始
    /// </summary>
    public class StartTaskEvent : AgentEvent<CommonAgentTaskParams> { }

    /// <summary>
    /// 任务执行中
    /// </summary>
    public class ExecutingTaskEvent : AgentEvent<CommonAgentTaskParams> { }

    /// <summary>
    /// 任务输出
    /// </summary>
    public class OutputTaskEvent : AgentEvent<CommonAgentTaskParams> { }

    /// <summary>
    /// 任务完成
    /// </summary>
    public class CompleteTaskEvent : AgentEvent<CommonAgentTaskParams> { }

    /// <summary>
    /// 任务错误
    /// </summary>
    public class ErrorTaskEvent : AgentEvent<CommonAgentTaskParams> { }

    /// <summary>
    /// 启动
    /// </summary>
    public class StartEvent : AgentEvent<CommonAgentRunParams> { }

    /// <summary>
    /// 停止
    /// </summary>
    public class StopEvent : AgentEvent<CommonAgentRunParams> { }

    /// <summary>
    /// 错误
    /// </summary>
    public class ErrorEvent : AgentEvent<CommonAgentRunParams> { }

    /// <summary>
    /// 提示
    /// </summary>
    public class InfoEvent : AgentEvent<CommonAgentRunParams> { }
}
