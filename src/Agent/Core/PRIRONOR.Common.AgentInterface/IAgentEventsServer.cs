/*
 * Duplex WCF service contract; clients call these operations, and the service answers events
 * through IAgentEventsCallback.
 */
using System.Collections.Generic;
using System.ServiceModel;
using PRIRONOR.Common.AgentParams;

namespace PRIRONOR.Common.AgentInterface
{
    /// <summary>
    /// 客户端服务：连接后通过回调收到所有事件
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IAgentEventsCallback))]
    public interface IAgentEventsServer
    {
        [OperationContract]
        List<CommonAgentIOParams> GetTasks();

        [OperationContract]
        void Connect();
    }
}
