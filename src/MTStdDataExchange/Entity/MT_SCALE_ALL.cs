using System;

namespace MTStdDataExchange.Entity
{
    /// <summary>
    /// 数据文件：每项一台设备
    /// </summary>
    public class MT_SCALE_ALL
    {
        /// <summary>
        /// The tests write this as &lt;MT_SCALE_ALL&gt;&lt;Items&gt;&lt;MTStdScaleInfo&gt;
        /// elements.
        /// </summary>
        public MTStdScaleInfo[] Items { get; set; }
    }

    public class MTStdScaleInfo
    {
        /// <summary>
        /// 设备ID，设备命令文件为 DeviceID.xml
        /// </summary>
        public String DeviceID { get; set; }
    }
}
