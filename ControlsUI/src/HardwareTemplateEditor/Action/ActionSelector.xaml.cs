using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using GalvoRia.Common.Enums;

namespace ControlsUI.HardwareTemplateEditor.Action
{
    /// <summary>
    /// One entry of an action expression: the purpose type, then the system or the hardware action,
    /// then a delete button.
    /// </summary>
    public partial class ActionSelector : UserControl
    {
        /// <summary>
        /// Created in code because it needs the pin dictionaries; it shares column 1 with the system
        /// picker and visibility decides which one is seen.
        /// </summary>
        HardwareActionSelector hardwareActionValue;

        public ActionSelector(Dictionary<int, string> pinIn, Dictionary<int, string> pinOut)
        {
            InitializeComponent();
            imgDelete.Source = ResourceImage.From(ControlsUI.Properties.Resources.DeleteRow);

            hardwareActionValue = new HardwareActionSelector(pinIn, pinOut) { Name = "hardwareActionValue", Visibility = Visibility.Collapsed };
            hardwareActionValue.ActionSelectionChanged += new SelectionChangedEventHandler(actionValue_SelectionChanged);
            Grid.SetColumn(hardwareActionValue, 1);
            grMain.Children.Add(hardwareActionValue);
        }

        /// <summary>
        /// An entry added after the first: it takes the expression's purpose type, locked so that
        /// all entries share one target.
        /// </summary>
        public ActionSelector(ConditionPurposeType conditionPurposeType, Dictionary<int, string> pinIn, Dictionary<int, string> pinOut)
            : this(pinIn, pinOut)
        {
            condPurposeType.SelectedConditionPurposeType = conditionPurposeType;
            IsPurposeTypeEnable = false;
        }

        /// <summary>
        /// Reads one entry of the text form that ToString produces: a pin action such as
        /// "OutPin3=true", or a system action name such as "DelayOneSecond". The editor splits its
        /// expression at commas, so the blank after each comma is trimmed here.
        /// </summary>
        public ActionSelector(string item, Dictionary<int, string> pinIn, Dictionary<int, string> pinOut)
            : this(pinIn, pinOut)
        {
            string[] lf = item.Trim().Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
            if (lf.Length == 1)
            {
                systemActionValue.SelectedValue = (SystemActionType)Enum.Parse(typeof(SystemActionType), lf[0]);
                condPurposeType.SelectedConditionPurposeType = ConditionPurposeType.System;
                return;
            }

            // The type is set before the pin number, because a type change resets the pin.
            if (lf[0].StartsWith(HardwarePinType.InPin.ToString()))
            {
                hardwareActionValue.SelectedHardwarePinType = HardwarePinType.InPin;
                hardwareActionValue.SelerctedPinNumber = int.Parse(lf[0].Replace(HardwarePinType.InPin.ToString(), string.Empty));
            }
            else
            {
                hardwareActionValue.SelectedHardwarePinType = HardwarePinType.OutPin;
                hardwareActionValue.SelerctedPinNumber = int.Parse(lf[0].Replace(HardwarePinType.OutPin.ToString(), string.Empty));
            }
            hardwareActionValue.SelectedHardwarePurposeValue = (HardwareActionValue)Enum.Parse(typeof(HardwareActionValue), lf[1]);
            condPurposeType.SelectedConditionPurposeType = ConditionPurposeType.Hardware;
        }

        private void condPurposeType_ConditionPurposeTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (condPurposeType.SelectedConditionPurposeType)
            {
                case ConditionPurposeType.Hardware:
                    systemActionValue.Visibility = Visibility.Collapsed;
                    hardwareActionValue.Visibility = Visibility.Visible;
                    break;
                case ConditionPurposeType.System:
                    systemActionValue.Visibility = Visibility.Visible;
                    hardwareActionValue.Visibility = Visibility.Collapsed;
                    break;
            }
            // The editor reads the purpose type of a lone entry from this event.
            actionValue_SelectionChanged(sender, e);
        }

        /// <summary>
        /// Passes any change on with this control as sender.
        /// </summary>
        private void actionValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ActionSelectionChanged != null)
                ActionSelectionChanged(this, e);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            hardwareActionValue.ActionSelectionChanged -= actionValue_SelectionChanged;
            if (DeleteActionValue != null)
                DeleteActionValue(this, null);
        }

        public event CleanUpVirtualizedItemEventHandler DeleteActionValue;

        public event SelectionChangedEventHandler ActionSelectionChanged;

        public ConditionPurposeType SelectedConditionPurposeType
        {
            get { return condPurposeType.SelectedConditionPurposeType; }
        }

        public bool IsPurposeTypeEnable
        {
            set { condPurposeType.IsEnabled = value; }
        }

        public Style ButtonBoxStyle
        {
            set { btnDelete.Style = value; }
        }

        public Style ComboBoxStyle
        {
            set
            {
                condPurposeType.ComboBoxStyle = value;
                systemActionValue.ComboBoxStyle = value;
                hardwareActionValue.ComboBoxStyle = value;
            }
        }

        /// <summary>
        /// The entry's text form, e.g. "OutPin3=true" or "DelayOneSecond"; empty when no type is
        /// selected.
        /// </summary>
        public override string ToString()
        {
            switch (condPurposeType.SelectedConditionPurposeType)
            {
                case ConditionPurposeType.Hardware:
                    return hardwareActionValue.ToString();
                case ConditionPurposeType.System:
                    return systemActionValue.ToString();
                default:
                    return String.Empty;
            }
        }
    }
}
