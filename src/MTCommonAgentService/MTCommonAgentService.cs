/*
 * Runs the agent as a Windows service named MTCommonAgent. The agent is created with the service
 * object, started in OnStart and stopped in OnStop.
 */
using System.ServiceProcess;

namespace PRIRONOR.Common.AgentService
{
    /// <summary>
    /// 计量测试服务
    /// </summary>
    public class MTCommonAgentService : ServiceBase
    {
        private MTCommonAgent _agent = new MTCommonAgent();

        public MTCommonAgentService()
        {
            this.ServiceName = "MTCommonAgent";
        }

        protected override void OnStart(string[] args)
        {
            this._agent.Start();
        }

        protected override void OnStop()
        {
            this._agent.Stop();
        }
    }
}
