using Mib.Model.Extensions.Attributes;
using System.ComponentModel;

namespace Mib.Model.Enums
{
    /// <summary>
    /// 访问类型
    /// </summary>
    public enum Access
    {
        /// <summary>
        /// 不可访问
        /// </summary>
        [MibTitle("not-accessible")]
        NotAccessible = 0,
        /// <summary>
        /// 可以访问可以通知
        /// </summary>
        [MibTitle("accessible-for-notify")]
        AccessibleFoNotify = 1,
        /// <summary>
        /// 只读访问
        /// </summary>
        [MibTitle("read-only")]
        ReadOnly = 2,
        /// <summary>
        /// 读写访问
        /// </summary>
        [MibTitle("read-write")]
        ReadWrite = 3,
        /// <summary>
        /// 读写创建 访问
        /// </summary>
        [MibTitle("read-create")]
        ReadCreate = 4,
        /// <summary>
        /// 只写访问
        /// </summary>
        [MibTitle("write-only")]
        WriteOnly = 5
    }
}
