/*
 * Acts as one shared WCF service object that keeps a table of connected clients' callback wrappers
 * and pushes agent events to all of them. Clients register through Connect and fetch pending tasks
 * through GetTasks, which hands the request to whatever provider the host attached to OnGetTasks.
 * Every method that touches the client table first passes through the shared _waitHandle, which is
 * used as a one-at-a-time gate. Each broadcast starts each client's callback on a thread-pool
 * delegate, so the loop does not wait for delivery. Closed and faulted channel handlers remove
 * entries from the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.ServiceModel;
using System.Threading;

using PRIRONOR.Common.AgentParams;
using PRIRONOR.Common.AgentInterface;

namespace PRIRONOR.Common.AgentService
{
    /// <summary>
    /// Single instance plus Multiple concurrency means every client call runs against this one
    /// object, possibly on several threads at once. That is why the table is gated by hand.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WCFServer : IAgentEventsServer
    {
        #region Variables

        /// <summary>
        /// Host-supplied provider that GetTasks calls to produce the list returned to a client.
        /// </summary>
        public delegate List<CommonAgentIOParams> GetTasksEvent();
        public event GetTasksEvent OnGetTasks;

        /// <summary>
        /// These private delegate types match the WCFCallback methods one for one. They exist so
        /// each call can be started with BeginInvoke.
        /// </summary>
        private delegate void TaskWaitingEvent(CommonAgentIOParams e);
        private delegate void StartTaskEvent(CommonAgentTaskParams e);
        private delegate void OutputTaskEvent(CommonAgentTaskParams e);
        private delegate void CompleteTaskEvent(CommonAgentTaskParams e);
        private delegate void ErrorTaskEvent(CommonAgentTaskParams e);
        private delegate void ExecutingTaskEvent(CommonAgentTaskParams e);

        private delegate void InfoEvent(CommonAgentRunParams e);
        private delegate void StartEvent(CommonAgentRunParams e);
        private delegate void StopEvent(CommonAgentRunParams e);
        private delegate void ErrorEvent(CommonAgentRunParams e);
        
        /// <summary>
        /// Connected clients, keyed by the GetHashCode of their callback channel.
        /// </summary>
        private Dictionary<int, WCFCallback> _lstClient;

        /// <summary>
        /// Created signalled, so the first WaitOne passes at once. As an AutoResetEvent, it lets
        /// exactly one waiter through and resets itself, so only one thread is inside a gated block
        /// until Set is called.
        /// </summary>
        private AutoResetEvent _waitHandle;
        #endregion

        #region Constructor / Destructor
        public WCFServer()
        {
            _lstClient = new Dictionary<int, WCFCallback>();
            _waitHandle = new AutoResetEvent(true);
        }
        #endregion

        #region Public method

        public void BroadcastTaskWaitingEvent(CommonAgentIOParams e)
        {
            // The gate ensures that Connect and the channel handlers do not change the dictionary
            // while its keys are being enumerated.
            this._waitHandle.WaitOne();

            this._waitHandle.Reset();
            TaskWaitingEvent h;
            foreach (int key in _lstClient.Keys)
            {
                try
                {
                    h = new TaskWaitingEvent(_lstClient[key].TaskWaitingEvent);
                    // BeginInvoke queues the call on the thread pool and returns immediately, so
                    // the gate is held only for the loop, not for delivery to each client. No
                    // completion callback is passed.
                    h.BeginInvoke(e, null, null);
                } catch (Exception ex)
                {
                    // A failure while starting the call for one client only skips that client; the
                    // rest still receive the event.
                    continue;
                }
            }
            // Reopens the gate for the next caller. Per-client errors are caught inside the loop,
            // so they do not stop this line from running.
            this._waitHandle.Set();
        }

        /// <summary>
        /// Each broadcast below repeats the gated fan-out of BroadcastTaskWaitingEvent. They differ
        /// only in the WCFCallback method invoked and the parameter type.
        /// </summary>
        public void BroadcastStartTaskEvent(CommonAgentTaskParams e)
        {
            this._waitHandle.WaitOne();

            this._waitHandle.Reset();
            StartTaskEvent h;
            foreach (int key in _lstClient.Keys)
            {
                try
                {
                    h = new StartTaskEvent(_lstClient[key].StartTaskEvent);
                    h.BeginInvoke(e, null, null);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            this._waitHandle.Set();
        }

        public void BroadcastOutputTaskEvent(CommonAgentTaskParams e)
        {
            this._waitHandle.WaitOne();

            this._waitHandle.Reset();
            OutputTaskEvent h;
            foreach (int key in _lstClient.Keys)
            {
                try
                {
                    h = new OutputTaskEvent(_lstClient[key].OutputTaskEvent);
                    h.BeginInvoke(e, null, null);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            this._waitHandle.Set();
        }

        public void BroadcastCompleteTaskEvent(CommonAgentTaskParams e)
        {
            this._waitHandle.WaitOne();

            this._waitHandle.Reset();
            CompleteTaskEvent h;
            foreach (int key in _lstClient.Keys)
            {
                try
                {
                    h = new CompleteTaskEvent(_lstClient[key].CompleteTaskEvent);
                    h.BeginInvoke(e, null, null);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            this._waitHandle.Set();
        }

        public void BroadcastErrorTaskEvent(CommonAgentTaskParams e)
        {
            this._waitHandle.WaitOne();

            this._waitHandle.Reset();
            ErrorTaskEvent h;
            foreach (int key in _lstClient.Keys)
            {
                try
                {
                    h = new ErrorTaskEvent(_lstClient[key].ErrorTaskEvent);
                    h.BeginInvoke(e, null, null);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            this._waitHandle.Set();
        }

        public void BroadcastExecutingTaskEvent(CommonAgentTaskParams e)
        {
            this._waitHandle.WaitOne();

            this._waitHandle.Reset();
            ExecutingTaskEvent h;
            foreach (int key in _lstClient.Keys)
            {
                try
                {
                    h = new ExecutingTaskEvent(_lstClient[key].ExecutingTaskEvent);
                    h.BeginInvoke(e, null, null);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            this._waitHandle.Set();
        }

        /// <summary>
        /// Run-level broadcasts from here on pass CommonAgentRunParams to the matching WCFCallback
        /// methods.
        /// </summary>
        public void BroadcastInfoEvent(CommonAgentRunParams e)
        {
            this._waitHandle.WaitOne();

            this._waitHandle.Reset();
            InfoEvent h;
            foreach (int key in _lstClient.Keys)
            {
                try
                {
                    h = new InfoEvent(_lstClient[key].InfoEvent);
                    h.BeginInvoke(e, null, null);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            this._waitHandle.Set();
        }

        public void BroadcastStartEvent(CommonAgentRunParams e)
        {
            this._waitHandle.WaitOne();

            this._waitHandle.Reset();
            StartEvent h;
            foreach (int key in _lstClient.Keys)
            {
                try
                {
                    h = new StartEvent(_lstClient[key].StartEvent);
                    h.BeginInvoke(e, null, null);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            this._waitHandle.Set();
        }

        public void BroadcastStopEvent(CommonAgentRunParams e)
        {
            this._waitHandle.WaitOne();

            this._waitHandle.Reset();
            StopEvent h;
            foreach (int key in _lstClient.Keys)
            {
                try
                {
                    h = new StopEvent(_lstClient[key].StopEvent);
                    h.BeginInvoke(e, null, null);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            this._waitHandle.Set();
        }

        public void BroadcastErrorEvent(CommonAgentRunParams e)
        {
            this._waitHandle.WaitOne();

            this._waitHandle.Reset();
            ErrorEvent h;
            foreach (int key in _lstClient.Keys)
            {
                try
                {
                    h = new ErrorEvent(_lstClient[key].ErrorEvent);
                    h.BeginInvoke(e, null, null);
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            this._waitHandle.Set();
        }
        #endregion

        #region Private method
        /// <summary>
        /// WCF raises this when a client channel faults. It removes the entry keyed by the sender's
        /// hash code under the same gate. Dictionary.Remove returns false for an absent key instead
        /// of throwing.
        /// </summary>
        private void Channel_Faulted(object sender, EventArgs e)
        {
            this._waitHandle.WaitOne();
            this._waitHandle.Reset();
            _lstClient.Remove(sender.GetHashCode());
            this._waitHandle.Set();
        }

        /// <summary>
        /// Same removal as Channel_Faulted, triggered when the channel closes.
        /// </summary>
        private void Channel_Closed(object sender, EventArgs e)
        {
            this._waitHandle.WaitOne();
            this._waitHandle.Reset();
            _lstClient.Remove(sender.GetHashCode());
            this._waitHandle.Set();
        }
        #endregion

        #region WCF Service Contract

        /// <summary>
        /// Returns an empty list when no provider is attached or when anything in the gated block
        /// throws. Otherwise it returns the provider's list. The finally block reopens the gate
        /// before the provider runs, so the provider executes ungated.
        /// </summary>
        public List<CommonAgentIOParams> GetTasks()
        {
            try
            {
                _waitHandle.WaitOne();
                _waitHandle.Reset();
                IAgentEventsCallback callBack = OperationContext.Current.GetCallbackChannel<IAgentEventsCallback>();
                // With no provider attached there is nothing to ask, so the client gets an empty
                // list instead of a null reference.
                if (OnGetTasks == null)
                {
                    return new List<CommonAgentIOParams>();
                }
            }
            catch (Exception ex)
            {
                return new List<CommonAgentIOParams>();
            }
            finally
            {
                _waitHandle.Set();
            }
            return OnGetTasks(); //outside _waitHandle: the agent broadcasts while holding its own handle
        }

        /// <summary>
        /// Registers the calling client. It takes the callback channel from the current operation
        /// context, hooks that channel's Closed and Faulted events, and stores a wrapper under the
        /// callback's hash code. Any exception is discarded, so the client sees no error if
        /// registration fails.
        /// </summary>
        public void Connect()
        {
            try
            {
                _waitHandle.WaitOne();
                _waitHandle.Reset();
                IAgentEventsCallback callBack = OperationContext.Current.GetCallbackChannel<IAgentEventsCallback>();
                // The handlers are attached before the duplicate check. Each Connect call
                // therefore adds them again, even when the client is already in the table.
                OperationContext.Current.Channel.Closed += new EventHandler(Channel_Closed);
                OperationContext.Current.Channel.Faulted += new EventHandler(Channel_Faulted);
                WCFCallback wcfCallBack = new WCFCallback(callBack);

                // Only the first wrapper for a given hash is kept; a repeated Connect leaves the
                // existing entry in place.
                if (!_lstClient.ContainsKey(callBack.GetHashCode()))
                { _lstClient.Add(callBack.GetHashCode(), wcfCallBack); }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Reopens the gate even when getting the channel, hooking events or adding the
                // entry throws, so later callers are not blocked.
                _waitHandle.Set();
            }
        }
        #endregion
    }
}
