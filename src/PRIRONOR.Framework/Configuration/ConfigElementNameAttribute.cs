/*
 * Attribute naming the XML element that holds a configuration class's settings;
 * ConfigManager.ReadConfig requires it on T.
 */
using System;

namespace PRIRONOR.Framework.Configuration
{
    /// <summary>
    /// 配置元素名称
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigElementNameAttribute : Attribute
    {
        public ConfigElementNameAttribute(String name)
        {
            this.Name = name;
        }

        public String Name { get; private set; }
    }
}
