namespace Mib
{
    /// <summary>
    /// OID类型
    /// </summary>
    public class SmiKeywords
    {
        ///BEGIN
        /// <summary>
        /// 模块声明
        /// </summary>
        public const string MODULE_ID = "MODULE-IDENTITY";
        /// <summary>
        /// 文本约定
        /// </summary>
        public const string TEXTUAL_CONVENTION = "TEXTUAL-CONVENTION";
        /// <summary>
        /// 代理功能
        /// </summary>
        public const string AGENT_CAPABILITIES = "AGENT-CAPABILITIES";
        /// <summary>
        /// 模块符合性
        /// </summary>
        public const string MODULE_COMP = "MODULE-COMPLIANCE";
        /// <summary>
        /// 陷阱
        /// </summary>
        public const string TRAP = "TRAP-TYPE";
        /// <summary>
        /// 通知 v2
        /// </summary>
        public const string NOTIFICATION_TYPE = "NOTIFICATION-TYPE";
        /// <summary>
        /// 通知
        /// </summary>
        public const string NOTIF_GRP = "NOTIFICATION-GROUP";
        /// <summary>
        /// OID 对象
        /// </summary>
        public const string OBJECT_ID = "OBJECT IDENTIFIER";
        /// <summary>
        /// 对象类型 标记
        /// </summary>
        public const string OBJECT_TYPE = "OBJECT-TYPE";
        /// <summary>
        /// 对象 符号
        /// </summary>
        public const string OBJECT_IDENTITY = "OBJECT-IDENTITY";
        /// <summary>
        /// 组类型
        /// </summary>
        public const string OBJECT_GRP = "OBJECT-GROUP";
        ///END

        ///OID Keywords
        /// <summary>
        /// 语法类型
        /// </summary>
        public const string OID_SYNTAX = "SYNTAX";
        /// <summary>
        /// 访问类型
        /// </summary>
        public const string OID_ACCESS = "ACCESS";
        /// <summary>
        /// 有效权限
        /// </summary>
        public const string OID_MAX_ACCESS = "MAX-ACCESS";
        /// <summary>
        /// 状态
        /// </summary>
        public const string STATUS = "STATUS";
        /// <summary>
        /// 描述
        /// </summary>
        public const string DESCRIPTION = "DESCRIPTION";
        /// <summary>
        /// 默认值类型
        /// </summary>
        public const string OID_DEFAULT_VALUE = "DEFVAL";
        /// <summary>
        /// 索引
        /// </summary>
        public const string OID_INDICES = "INDEX";
        /// <summary>
        /// 引用
        /// </summary>
        public const string REFERENCE = "REFERENCE";
        /// <summary>
        /// 增强
        /// </summary>
        public const string OID_AUGMENTS = "AUGMENTS";

        /// <summary>
        /// 模块更新时间
        /// </summary>
        public const string MODULE_LAST_UPDATED = "LAST-UPDATED";
        /// <summary>
        /// 组织
        /// </summary>
        public const string MODULE_ORGANIZATION = "ORGANIZATION";
        /// <summary>
        /// 联系信息
        /// </summary>
        public const string MODULE_CONTACT = "CONTACT-INFO";
        /// <summary>
        /// 版本
        /// </summary>
        public const string REVISION = "REVISION";
        /// <summary>
        /// 对象
        /// </summary>
        public const string OBJECTS = "OBJECTS";
        /// <summary>
        /// 企业标记
        /// </summary>
        public const string ENT = "ENTERPRISE";
        /// <summary>
        /// 通知
        /// </summary>
        public const string NOTIFS = "NOTIFICATIONS";

        /// <summary>
        /// 模块开始
        /// </summary>
        public const string MIB_BEGIN = "DEFINITIONS ::= BEGIN";
        /// <summary>
        /// 模块结束
        /// </summary>
        public const string MIB_END = "END";

        /// <summary>
        /// Keyword that opens the import list of a module. The list runs up to each FROM, which
        /// names the module the preceding symbols come from. For example, "IMPORTS a, b FROM X-MIB
        /// c FROM Y-MIB;" takes a and b from X-MIB and c from Y-MIB.
        /// </summary>
        public const string IMPORTS_BEGIN = "IMPORTS";
        /// <summary>
        /// 包括的头部
        /// </summary>
        public const string FROM = "FROM";

        /// <summary>
        /// 换行模式字符
        /// </summary>
        public const string NEWLINE_REGEX = "\n|\r\n|\r";
        /// <summary>
        /// Characters stripped from both ends of a text line: space, carriage return and line feed.
        /// Tabs are not in the set, so a line indented with tabs keeps them after trimming.
        /// </summary>
        public static readonly char[] StartEndTrim = new char[] { ' ', '\r', '\n' };
        /// <summary>
        /// Only line-break characters are in this set, so trimming with it keeps leading and
        /// trailing spaces. Use it where indentation or padding must survive, and StartEndTrim
        /// where it must not.
        /// </summary>
        public static readonly char[] NewLineTrim = new char[] { '\r', '\n' };

        /// <summary>
        /// 文件块标识
        /// </summary>
        public const string OCTET_STRING = "OCTET STRING";
        /// <summary>
        /// 序列标识
        /// </summary>
        public const string SEQUENCE = "SEQUENCE";
        /// <summary>
        /// 等号标识
        /// </summary>
        public const string ASSIGNMENT = "::=";

        /// <summary>
        /// 双制表符
        /// </summary>
        public const string DoubleTab = "               ";
        /// <summary>
        /// 单制表符
        /// </summary>
        public const string Tab = "     ";

        public const string QUOTE = "\"";
        public const string SPACE = " ";
        public const string COMMA = ",";
        public const string SINGLE_LINE_COMMENT = "--";
        public const string ROUND_BRACKET_START = "(";
        public const string ROUND_BRACKET_STOP = ")";
        public const string CURLY_BRACKET_START = "{";
        public const string CURLY_BRACKET_STOP = "}";
    }
}
