/*
 * Generic event base: keeps a list of handlers and calls each one synchronously with the sender
 * and payload.
 */
using System;
using System.Collections.Generic;

namespace PRIRONOR.Common.AgentInterface
{
    /// <summary>
    /// 事件：订阅者按订阅顺序在发布线程上调用
    /// </summary>
    public abstract class AgentEvent<TPayload>
    {
        private readonly List<Action<Object, TPayload>> _subscribers = new List<Action<Object, TPayload>>();

        /// <summary>
        /// There is no unsubscribe; a handler stays registered for the life of the event object.
        /// </summary>
        public void Subscribe(Action<Object, TPayload> action)
        {
            lock (_subscribers)
            {
                _subscribers.Add(action);
            }
        }

        public void Publish(Object sender, TPayload e)
        {
            Action<Object, TPayload>[] subscribers;
            lock (_subscribers)
            {
                // Copying under the lock lets handlers run outside it, so a handler may subscribe
                // during a publish without deadlock; the new handler first runs on the next
                // publish.
                subscribers = _subscribers.ToArray();
            }
            foreach (Action<Object, TPayload> action in subscribers)
            {
                // An exception thrown by a handler propagates to the publisher and skips the
                // handlers after it.
                action(sender, e);
            }
        }
    }
}
