/*
 * WCF callback contract through which the service pushes task and run-state notices to a connected
 * client. Every operation is one-way, so the service does not wait for the client to process a
 * call, and each method must return void.
 */
using System.ServiceModel;
using PRIRONOR.Common.AgentParams;

namespace PRIRONOR.Common.AgentInterface
{
    /// <summary>
    /// 客户端回调
    /// </summary>
    public interface IAgentEventsCallback
    {
        [OperationContract(IsOneWay = true)]
        void TaskWaitingEvent(CommonAgentIOParams e);

        [OperationContract(IsOneWay = true)]
        void StartTaskEvent(CommonAgentTaskParams e);

        [OperationContract(IsOneWay = true)]
        void ExecutingTaskEvent(CommonAgentTaskParams e);

        [OperationContract(IsOneWay = true)]
        void OutputTaskEvent(CommonAgentTaskParams e);

        [OperationContract(IsOneWay = true)]
        void CompleteTaskEvent(CommonAgentTaskParams e);

        [OperationContract(IsOneWay = true)]
        void ErrorTaskEvent(CommonAgentTaskParams e);

        /// <summary>
        /// Info, start, stop and error notices carry run parameters, not task counts.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void InfoEvent(CommonAgentRunParams e);

        [OperationContract(IsOneWay = true)]
        void StartEvent(CommonAgentRunParams e);

        [OperationContract(IsOneWay = true)]
        void StopEvent(CommonAgentRunParams e);

        [OperationContract(IsOneWay = true)]
        void ErrorEvent(CommonAgentRunParams e);
    }
}
