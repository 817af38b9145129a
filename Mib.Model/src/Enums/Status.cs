using Mib.Model.Extensions.Attributes;
using System;

namespace Mib.Model.Enums
{
    /// <summary>
    /// 状态类型
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// 当前
        /// </summary>
        [MibTitle("current")]
        Current = 0,
        /// <summary>
        /// 可选
        /// </summary>
        [MibTitle("optional")]
        Optional = 1,
        /// <summary>
        /// 弃用
        /// </summary>
        [MibTitle("deprecated")]
        Deprecated = 2,
        /// <summary>
        /// 强制
        /// </summary>
        [MibTitle("mandatory")]
        Mandatory = 3,
        /// <summary>
        /// 过期
        /// </summary>
        [MibTitle("obsolete")]
        Obsolete = 4
    }
}
