/*
 * Colored icon keyed by ActionIconKind, drawing its layers from the index map an
 * ActionIconDataFactory supplies.
 */
using IntellectModels;

namespace IntellectGuiHost.Config.Icons
{
    /// <summary>
    /// 操作图标类
    /// </summary>
    public class ActionIcon : BaseColoredIcon<ActionIconKind>
    {
        static ActionIcon() { }
        public ActionIcon() : base(() => new ActionIconDataFactory())
        {

        }
    }
}
