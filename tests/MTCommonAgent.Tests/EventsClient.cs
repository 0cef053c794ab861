/*
 * Test client that connects over net.tcp without security to the first endpoint of the first
 * service in the app's WCF configuration. It registers itself as the duplex callback and calls
 * Connect. Each callback appends an (event name, task ID, params) entry to a shared list under
 * that list's lock and pulses any waiters. WaitFor reads the list, filtered by task ID, until a
 * condition holds or five seconds pass. Run-level events are stored with a null task ID.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using PRIRONOR.Common.AgentInterface;
using PRIRONOR.Common.AgentParams;

namespace PRIRONOR.Common.AgentService.Tests
{
    /// <summary>
    /// A WCF client on the configured endpoint that records every event it receives.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class EventsClient : IAgentEventsCallback, IDisposable
    {
        /// <summary>
        /// Guarded by its own monitor: Add writes to it and pulses, and WaitFor reads it and waits
        /// on it.
        /// </summary>
        private readonly List<Tuple<String, String, Object>> _events = new List<Tuple<String, String, Object>>();
        private readonly DuplexChannelFactory<IAgentEventsServer> _factory;

        public EventsClient()
        {
            // The address is taken from the services section, so the client dials the agent's own
            // configured endpoint rather than a client endpoint.
            ServicesSection services = (ServicesSection)ConfigurationManager.GetSection("system.serviceModel/services");
            _factory = new DuplexChannelFactory<IAgentEventsServer>(new InstanceContext(this), new NetTcpBinding(SecurityMode.None),
                services.Services[0].Endpoints[0].Address.ToString());
            Server = _factory.CreateChannel();
            Server.Connect();
        }

        public IAgentEventsServer Server { get; private set; }

        /// <summary>
        /// The events received for a task, as (name, params); waits until the condition holds (5 s at most).
        /// </summary>
        public List<Tuple<String, Object>> WaitFor(String taskID, Func<List<Tuple<String, Object>>, Boolean> until)
        {
            // The deadline is only checked after each read. WaitFor therefore returns whatever has
            // arrived once five seconds pass, even when the condition is still false, and callers
            // must assert on the result.
            DateTime end = DateTime.Now.AddSeconds(5);
            lock (_events)
            {
                while (true)
                {
                    // Passing a null taskID selects the run-level events, because those are added
                    // with a null ID and string == compares values.
                    List<Tuple<String, Object>> received = _events.Where(o => o.Item2 == taskID).Select(o => Tuple.Create(o.Item1, o.Item3)).ToList();
                    if (until(received) || DateTime.Now > end)
                    {
                        return received;
                    }
                    // Monitor.Wait releases the lock so that Add can run. The 100 ms timeout
                    // rechecks the deadline even when no pulse comes.
                    Monitor.Wait(_events, 100);
                }
            }
        }

        private void Add(String name, String taskID, Object e)
        {
            lock (_events)
            {
                _events.Add(Tuple.Create(name, taskID, e));
                // PulseAll wakes every WaitFor caller, since each one tests its own condition.
                Monitor.PulseAll(_events);
            }
        }

        public void TaskWaitingEvent(CommonAgentIOParams e) { Add("TaskWaiting", e.TaskID, e); }
        public void StartTaskEvent(CommonAgentTaskParams e) { Add("StartTask", e.TaskID, e); }
        public void ExecutingTaskEvent(CommonAgentTaskParams e) { Add("ExecutingTask", e.TaskID, e); }
        public void OutputTaskEvent(CommonAgentTaskParams e) { Add("OutputTask", e.TaskID, e); }
        public void CompleteTaskEvent(CommonAgentTaskParams e) { Add("CompleteTask", e.TaskID, e); }
        public void ErrorTaskEvent(CommonAgentTaskParams e) { Add("ErrorTask", e.TaskID, e); }
        public void InfoEvent(CommonAgentRunParams e) { Add("Info", null, e); }
        public void StartEvent(CommonAgentRunParams e) { Add("Start", null, e); }
        public void StopEvent(CommonAgentRunParams e) { Add("Stop", null, e); }
        public void ErrorEvent(CommonAgentRunParams e) { Add("Error", null, e); }

        public void Dispose()
        {
            // Abort closes the factory and its channel immediately, without a graceful close.
            _factory.Abort();
        }
    }
}
