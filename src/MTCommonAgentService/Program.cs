/*
 * Service entry point; ServiceBase.Run hands control to the Windows service controller and returns
 * only when the service stops.
 */
using System.ServiceProcess;

namespace PRIRONOR.Common.AgentService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new MTCommonAgentService());
        }
    }
}
