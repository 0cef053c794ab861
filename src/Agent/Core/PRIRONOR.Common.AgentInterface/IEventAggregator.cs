namespace PRIRONOR.Common.AgentInterface
{
    /// <summary>
    /// 事件聚合
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// 每种事件一个共享实例
        /// </summary>
        TEvent GetEvent<TEvent>() where TEvent : new();
    }
}
