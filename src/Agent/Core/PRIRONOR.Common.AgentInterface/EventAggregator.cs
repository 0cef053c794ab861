/*
 * Hands out one shared instance of each event type, creating it on first request, so publishers
 * and subscribers meet on the same object.
 */
using System;
using System.Collections.Generic;

namespace PRIRONOR.Common.AgentInterface
{
    /// <summary>
    /// 事件聚合
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, Object> _events = new Dictionary<Type, Object>();

        public TEvent GetEvent<TEvent>() where TEvent : new()
        {
            // The lock makes concurrent first requests for one type return the same instance
            // instead of each creating its own.
            lock (_events)
            {
                Object ev;
                if (!_events.TryGetValue(typeof(TEvent), out ev))
                {
                    ev = new TEvent();
                    _events.Add(typeof(TEvent), ev);
                }
                return (TEvent)ev;
            }
        }
    }
}
