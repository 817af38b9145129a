using Mib.Model.Extensions.Attributes;

namespace Mib.Model.Enums
{
    /// <summary>
    /// 语法默认类型
    /// </summary>
    public enum SyntaxDefaultType
    {
        /// <summary>
        /// 整数型
        /// </summary>
        [MibTitle("INTEGER")]
        INTEGER = 0,
        /// <summary>
        /// 整数32型
        /// </summary>
        [MibTitle("Integer32")]
        Integer32 = 1,
        /// <summary>
        /// 计数型
        /// </summary>
        [MibTitle("Counter")]
        Counter = 2,
        /// <summary>
        /// 计数32型
        /// </summary>
        [MibTitle("Counter32")]
        Counter32 = 3,
        /// <summary>
        /// 测量型
        /// </summary>
        [MibTitle("Gauge")]
        Gauge = 4,
        /// <summary>
        /// 测量32型
        /// </summary>
        [MibTitle("Gauge32")]
        Gauge32 = 5,
        /// <summary>
        /// 八位字符组型
        /// </summary>
        [MibTitle("OCTET STRING")]
        OCTET_STRING = 6,
        /// <summary>
        /// 空值型
        /// </summary>
        [MibTitle("NULL")]
        NULL = 7,
        /// <summary>
        /// 时间戳型
        /// </summary>
        [MibTitle("TimeTicks")]
        TimeTicks = 8,
        /// <summary>
        ///不透明型
        /// </summary>
        [MibTitle("Opaque")]
        Opaque = 9,
        /// <summary>
        /// IP地址型
        /// </summary>
        [MibTitle("IpAddress")]
        IpAddress = 10,
        /// <summary>
        /// 计数64型
        /// </summary>
        [MibTitle("Counter64")]
        Counter64 = 11,
        /// <summary>
        /// 无符号32型
        /// </summary>
        [MibTitle("Unsigned32")]
        Unsigned32 = 12,
        /// <summary>
        /// 顺序型
        /// </summary>
        [MibTitle("SEQUENCE OF")]
        SEQUENCE_OF = 13
    }
}
