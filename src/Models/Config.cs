/*
 * ConfigModel is a plain holder pairing a ConfigType category with tName, name and value text; the
 * enum's explicit numbers 0, 1 and 2 fix its integer form.
 */
using DataBridge.DbProcess;

namespace DataBridge.Models
{
    public enum ConfigType
    {
        /// <summary>
        /// 公共数据
        /// </summary>
        Public = 0,
        /// <summary>
        /// 采集器配置
        /// </summary>
        Collector = 1,
        /// <summary>
        /// 侦听器配置
        /// </summary>
        Spy = 2
    }

    public class ConfigModel
    {
        public ConfigType type { get; set; }
        public string tName { get; set; }
        public string name { get; set; }
        public string value { get; set; }
    }
}
