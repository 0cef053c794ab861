namespace PRIRONOR.Framework.Configuration
{
    /// <summary>
    /// 配置元素基类，默认值在构造函数中设置
    /// </summary>
    public abstract class AbstractConfigElement
    {
    }
}
