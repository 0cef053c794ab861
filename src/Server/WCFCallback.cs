/*
 * Wraps one client's callback channel so the server can raise agent events on it without any
 * exception reaching the caller. Each method forwards its argument to the callback operation of
 * the same name and discards any exception that operation throws. The server calls these methods
 * from thread-pool delegates, once for each registered client.
 */
using System.ServiceModel;

using PRIRONOR.Common.AgentParams;
using PRIRONOR.Common.AgentInterface;
namespace PRIRONOR.Common.AgentService
{
    public class WCFCallback
    {
        /// <summary>
        /// Set once by the constructor and never replaced, so a wrapper stays tied to the channel
        /// it was built with.
        /// </summary>
        IAgentEventsCallback Callback { get; set; }

        public WCFCallback(IAgentEventsCallback callback)
        {
            this.Callback = callback;
        }

        /// <summary>
        /// The empty catch means a failing client produces no error and no log. The caller cannot
        /// tell whether the event was delivered.
        /// </summary>
        public void TaskWaitingEvent(CommonAgentIOParams e)
        {
            try
            {
                Callback.TaskWaitingEvent(e);
            }
            catch { }
        }

        public void StartTaskEvent(CommonAgentTaskParams e)
        {
            try
            {
                Callback.StartTaskEvent(e);
            }
            catch { }
        }

        public void ExecutingTaskEvent(CommonAgentTaskParams e)
        {
            try
            {
                Callback.ExecutingTaskEvent(e);
            }
            catch { }
        }

        public void OutputTaskEvent(CommonAgentTaskParams e)
        {
            try
            {
                Callback.OutputTaskEvent(e);
            }
            catch { }
        }

        public void CompleteTaskEvent(CommonAgentTaskParams e)
        {
            try
            {
                Callback.CompleteTaskEvent(e);
            }
            catch { }
        }
        
        public void ErrorTaskEvent(CommonAgentTaskParams e)
        {            
            try
            {
                Callback.ErrorTaskEvent(e);
            }
            catch { }
        }

        /// <summary>
        /// The four run-level methods from here on carry CommonAgentRunParams instead of per-task
        /// parameters, but they follow the same forward-and-discard pattern.
        /// </summary>
        public void InfoEvent(CommonAgentRunParams e)
        {
            try
            {
                Callback.InfoEvent(e);
            }
            catch { }
        }

        public void StartEvent(CommonAgentRunParams e)
        {
            try
            {
                Callback.StartEvent(e);
            }
            catch { }
        }

        public void StopEvent(CommonAgentRunParams e)
        {
            try
            {
                Callback.StopEvent(e);
            }
            catch { }
        }

        public void ErrorEvent(CommonAgentRunParams e)
        {
            try
            {
                Callback.ErrorEvent(e);
            }
            catch { }
        }
    }
}
