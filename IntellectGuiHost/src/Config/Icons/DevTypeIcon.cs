/*
 * Colored icon keyed by DevType that uses a DevTypeIconDataFactory as its index map.
 */
using IntellectModels;
using System.Windows;

namespace IntellectGuiHost.Config.Icons
{
    public class DevTypeIcon : BaseColoredIcon<DevType>
    {
        static DevTypeIcon()
        {
            // Makes WPF look up the default style keyed by the DevTypeIcon type instead of a base
            // type's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DevTypeIcon), new FrameworkPropertyMetadata(typeof(DevTypeIcon)));
        }

        public DevTypeIcon() : base(() => new DevTypeIconDataFactory())
        {
            DefaultStyleKey = typeof (DevTypeIcon);
        }
    }
}
