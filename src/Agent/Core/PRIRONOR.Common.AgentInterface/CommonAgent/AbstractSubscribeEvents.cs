/*
 * Base class that subscribes to the aggregator's events and routes each one to an abstract handler
 * chosen by the sender's type. Task-component senders reach the Task handlers and IO-component
 * senders reach the IO handlers. Senders of any other type are ignored. Subclasses implement the
 * handlers and call SubscribeEvents once, after EventAggregator has been set.
 */
using System;
using System.ComponentModel.Composition;
using PRIRONOR.Common.AgentInterface.IOComponent;
using PRIRONOR.Common.AgentInterface.TaskComponent;
using PRIRONOR.Common.AgentParams;

namespace PRIRONOR.Common.AgentInterface.CommonAgent
{
    /// <summary>
    /// 订阅组件事件，按发送者类型分发
    /// </summary>
    public abstract class AbstractSubscribeEvents
    {
        /// <summary>
        /// Filled in by MEF composition; until then it is null and SubscribeEvents does nothing.
        /// </summary>
        [Import]
        public IEventAggregator EventAggregator { get; set; }

        protected abstract void TaskInfo(ITaskComponent sender, CommonAgentRunParams e);

        protected abstract void TaskErrorTask(ITaskComponent sender, CommonAgentTaskParams e);

        protected abstract void TaskCompleteTask(ITaskComponent sender, CommonAgentTaskParams e);

        protected abstract void TaskExecutingTask(ITaskComponent sender, CommonAgentTaskParams e);

        protected abstract void TaskStartTask(ITaskComponent sender, CommonAgentTaskParams e);

        protected abstract void IOStartTask(IIOComponent sender, CommonAgentIOParams e);

        protected abstract void IOCompleteTask(IIOComponent sender, CommonAgentTaskParams e);

        protected abstract void IOError(IIOComponent sender, CommonAgentRunParams e);

        protected abstract void IOInfo(IIOComponent sender, CommonAgentRunParams e);

        /// <summary>
        /// 订阅组件事件
        /// </summary>
        public void SubscribeEvents()
        {
            // No aggregator means no subscriptions at all, and the method gives no error.
            if (EventAggregator == null)
            {
                return;
            }

            // With the EventAggregator and AgentEvent shown here, calling SubscribeEvents twice
            // adds a second set of handlers, so each publish then reaches every handler twice.
            EventAggregator.GetEvent<StartTaskEvent>().Subscribe((sender, e) => { if (sender is ITaskComponent task) TaskStartTask(task, e); });
            EventAggregator.GetEvent<ExecutingTaskEvent>().Subscribe((sender, e) => { if (sender is ITaskComponent task) TaskExecutingTask(task, e); });
            EventAggregator.GetEvent<ErrorTaskEvent>().Subscribe((sender, e) => { if (sender is ITaskComponent task) TaskErrorTask(task, e); });
            EventAggregator.GetEvent<TaskWaitingEvent>().Subscribe((sender, e) => { if (sender is IIOComponent io) IOStartTask(io, e); });
            EventAggregator.GetEvent<ErrorEvent>().Subscribe((sender, e) => { if (sender is IIOComponent io) IOError(io, e); });
            // Complete and Info events come from both component kinds; an object implementing both
            // interfaces goes only to the Task handler because that branch is tested first.
            EventAggregator.GetEvent<CompleteTaskEvent>().Subscribe((sender, e) =>
            {
                if (sender is ITaskComponent task) TaskCompleteTask(task, e);
                else if (sender is IIOComponent io) IOCompleteTask(io, e);
            });
            EventAggregator.GetEvent<InfoEvent>().Subscribe((sender, e) =>
            {
                if (sender is ITaskComponent task) TaskInfo(task, e);
                else if (sender is IIOComponent io) IOInfo(io, e);
            });
        }
    }
}
