/*
 * Loads one configuration class from an XML file by reflection.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace PRIRONOR.Framework.Configuration
{
    /// <summary>
    /// 配置管理
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// 读取 configuration/节/元素/Setting[@name=属性名]/value，文件中没有的设置保留默认值
        /// </summary>
        public static T ReadConfig<T>(String file) where T : AbstractConfigElement, new()
        {
            T config = new T();
            // Both lookups need the attribute on T; if one is absent, GetCustomAttribute returns
            // null and reading Name throws NullReferenceException.
            String section = typeof(T).GetCustomAttribute<ConfigSectionNameAttribute>().Name;
            String element = typeof(T).GetCustomAttribute<ConfigElementNameAttribute>().Name;

            XmlDocument doc = new XmlDocument();
            doc.Load(file);

            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                // Only properties marked ConfigProperty are read; inherit is true, so the mark may
                // come from an inherited attribute.
                if (!property.IsDefined(typeof(ConfigPropertyAttribute), true))
                {
                    continue;
                }
                // Example: section "Agent", element "Main", property Port gives
                // configuration/Agent/Main/Setting[@name='Port']/value.
                XmlNode node = doc.SelectSingleNode(String.Format("configuration/{0}/{1}/Setting[@name='{2}']/value", section, element, property.Name));
                if (node != null)
                {
                    // The invariant culture makes "1.5" parse as one and a half on any machine
                    // locale; Convert.ChangeType cannot produce enum types, so enum properties
                    // throw InvalidCastException, and a read-only property makes SetValue throw.
                    property.SetValue(config, Convert.ChangeType(node.InnerText, property.PropertyType, CultureInfo.InvariantCulture), null);
                }
            }

            return config;
        }
    }
}
