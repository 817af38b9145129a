/*
 * Edits one hardware condition: a pin type (input or output), a pin number and a true/false value,
 * each shown as a text block that becomes a combo box under the pointer. The pin-type choice
 * decides which pin-name dictionary feeds the pin combo, and changing it resets the pin to the
 * first entry. Every selection change updates the matching text and raises
 * ConditionPurposeValueSelectionChanged, while the delete button raises DeleteConditonValue. The
 * typed Selected* properties read and write the three combos, and SelectedPurposeValue joins them
 * into one string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GalvoRia.Common.Enums;
using GalvoRia.Common.Enums.Extensions;
using ControlsUI.Properties;
using System.Windows.Interop;

namespace ControlsUI.HardwareTemplateEditor
{
    /// <summary>
    /// Interaction logic for HardwareConditionPurposeSelector.xaml
    /// </summary>
    public partial class HardwareConditionPurposeSelector : UserControl
    {
        /// <summary>
        /// Pin type to display title; the pin-type combo lists these pairs, and its selection
        /// chooses between pinInNames and pinOutNames.
        /// </summary>
        private Dictionary<HardwarePinType, string> hardwarePinType = new Dictionary<HardwarePinType, string>();
        private Dictionary<HardwarePurposeValue, string> hardwarePinValue = new Dictionary<HardwarePurposeValue, string>();
        /// <summary>
        /// Pin number to display name, filled with defaults for inputs 1 to 5 and outputs 1 to 16
        /// unless the second constructor replaces them with the caller's dictionaries, which are
        /// then held by reference, not copied.
        /// </summary>
        private Dictionary<int, string> pinInNames = new Dictionary<int, string>();
        private Dictionary<int, string> pinOutNames = new Dictionary<int, string>();

        public HardwareConditionPurposeSelector()
        {
            InitializeComponent();
            imgDelete.Source = ResourceImage.From(ControlsUI.Properties.Resources.DeleteRow);
            for (int i = 1; i <= 5; i++)
            {
                pinInNames.Add(i, string.Format("Вход №{0}", i));
            }
            for (int i = 1; i <= 16; i++)
            {
                pinOutNames.Add(i, string.Format("Выход №{0}", i));
            }
            hardwarePinValue.Add(HardwarePurposeValue.@false, HardwarePurposeValue.@false.GetTitle());
            hardwarePinValue.Add(HardwarePurposeValue.@true, HardwarePurposeValue.@true.GetTitle());
            cbPinValue.ItemsSource = hardwarePinValue;
            cbPinValue.SelectedIndex = 0;

            hardwarePinType.Add(HardwarePinType.InPin, HardwarePinType.InPin.GetTitle());
            hardwarePinType.Add(HardwarePinType.OutPin, HardwarePinType.OutPin.GetTitle());
            cbHardwarePinType.ItemsSource = hardwarePinType;
            // Pin names are not bound directly here; cbPinName gets its list from
            // cbHardwarePinType_SelectionChanged, which picks it from the selected pin type.
            cbHardwarePinType.SelectedIndex = 0;

        }

        /// <summary>
        /// Replaces the default pin lists only when the given ones are non-empty. The lists are
        /// swapped after this() has already bound the default input names, so the input names are
        /// bound again here.
        /// </summary>
        public HardwareConditionPurposeSelector(Dictionary<int, string> pinIn, Dictionary<int, string> pinOut)
            : this()
        {
            if (pinIn != null && pinIn.Count > 0)
            {
                pinInNames = pinIn;
                if (SelectedHardwarePinType == HardwarePinType.InPin)
                {
                    cbPinName.ItemsSource = pinInNames;
                    cbPinName.SelectedIndex = 0;
                }
            }

            // A replacement output list is only stored; it reaches cbPinName when
            // cbHardwarePinType_SelectionChanged runs with OutPin selected.
            if (pinOut != null && pinOut.Count > 0)
            {
                pinOutNames = pinOut;
            }
        }
       

        public System.Windows.Style ButtonBoxStyle
        {
            get { return btnDelete.Style; }
            set { btnDelete.Style = value; }
        }

        public System.Windows.Style ComboBoxStyle
        {
            // The getter reports only the pin-type combo, while the setter styles all three combo
            // boxes.
            get { return cbHardwarePinType.Style; }
            set { 
                cbHardwarePinType.Style = value;
                cbPinName.Style = value;
                cbPinValue.Style = value;
            }
        }
        public System.Windows.Style TextBlockStyle
        {
            // As with ComboBoxStyle, the getter reads one text block and the setter styles all
            // three.
            get { return txtHardwarePinType.Style; }
            set { 
                txtHardwarePinType.Style = value;
                txtPinName.Style = value;
                txtPinValue.Style = value;
            }
        }
        

        public event CleanUpVirtualizedItemEventHandler DeleteConditonValue;

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (DeleteConditonValue != null)
            {
                // Handlers receive this selector as sender and null event arguments, so they must
                // not read the arguments.
                DeleteConditonValue(this, null);
            }
        }

        /// <summary>
        /// Raised by all three selection handlers, but the pin-type and pin-name handlers pass
        /// their combo box as sender while the pin-value handler passes this selector, so handlers
        /// should not rely on the sender's type.
        /// </summary>
        public event SelectionChangedEventHandler ConditionPurposeValueSelectionChanged;


        private void txtHardwarePinType_MouseEnter(object sender, MouseEventArgs e)
        {
            txtHardwarePinType.Visibility = System.Windows.Visibility.Collapsed;
            cbHardwarePinType.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbHardwarePinType_MouseLeave(object sender, MouseEventArgs e)
        {
            cbHardwarePinType.Visibility = System.Windows.Visibility.Collapsed;
            txtHardwarePinType.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbHardwarePinType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbHardwarePinType.Visibility = System.Windows.Visibility.Collapsed;
            txtHardwarePinType.Visibility = System.Windows.Visibility.Visible;
            txtHardwarePinType.Text = ((KeyValuePair<HardwarePinType, string>)cbHardwarePinType.SelectedItem).Value;
            switch (((KeyValuePair<HardwarePinType, string>)cbHardwarePinType.SelectedItem).Key)
            {
                case HardwarePinType.InPin:
                    cbPinName.ItemsSource = pinInNames;
                    break;
                case HardwarePinType.OutPin:
                    cbPinName.ItemsSource = pinOutNames;
                    break;
                default:
                    break;
            }
            // Swapping ItemsSource can leave cbPinName without a selection; index 0 picks the
            // first entry of the new list, so switching to outputs with the default names shows
            // output 1.
            cbPinName.SelectedIndex = 0;
            if (ConditionPurposeValueSelectionChanged != null)
            {
                ConditionPurposeValueSelectionChanged(sender, e);
            }
        }

    


        private void txtPinName_MouseEnter(object sender, MouseEventArgs e)
        {
            txtPinName.Visibility = System.Windows.Visibility.Collapsed;
            cbPinName.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbPinName_MouseLeave(object sender, MouseEventArgs e)
        {
            cbPinName.Visibility = System.Windows.Visibility.Collapsed;
            txtPinName.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbPinName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbPinName.Visibility = System.Windows.Visibility.Collapsed;
            txtPinName.Visibility = System.Windows.Visibility.Visible;
            // A source swap can raise this with no selected item; the early return keeps the cast
            // below from failing and holds back the event until a pin is chosen again.
            if (cbPinName.SelectedItem == null)
            {
                return;
            }
            txtPinName.Text = ((KeyValuePair<int, string>)cbPinName.SelectedItem).Value;

            if (ConditionPurposeValueSelectionChanged != null)
            {
                ConditionPurposeValueSelectionChanged(sender, e);
            }
        }

        private void txtPinValue_MouseEnter(object sender, MouseEventArgs e)
        {
            txtPinValue.Visibility = System.Windows.Visibility.Collapsed;
            cbPinValue.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbPinValue_MouseLeave(object sender, MouseEventArgs e)
        {
            cbPinValue.Visibility = System.Windows.Visibility.Collapsed;
            txtPinValue.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbPinValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbPinValue.Visibility = System.Windows.Visibility.Collapsed;
            txtPinValue.Visibility = System.Windows.Visibility.Visible;
            txtPinValue.Text = ((KeyValuePair<HardwarePurposeValue, string>)cbPinValue.SelectedItem).Value;
            if (ConditionPurposeValueSelectionChanged != null)
            {
                ConditionPurposeValueSelectionChanged(this, e);
            }
        }


        public string SelectedPurposeValue
        {
            get 
            {
                // Joins type, pin and "=" value, with every "@" removed from the value text; if
                // the three selections print as InPin, 3 and true, the result is InPin3=true. Each
                // combo must have a selection, or ToString on a null SelectedValue throws.
                return string.Format("{0}{1}={2}", cbHardwarePinType.SelectedValue.ToString(), cbPinName.SelectedValue.ToString(), cbPinValue.SelectedValue.ToString().Replace("@", string.Empty)); 
            }
        }

        public override string ToString()
        {
            return SelectedPurposeValue;
        }

        public GalvoRia.Common.Enums.HardwarePinType SelectedHardwarePinType
        {
            get
            {
                return (GalvoRia.Common.Enums.HardwarePinType)cbHardwarePinType.SelectedValue;
            }
            set
            {
                // Setting a different pin type runs the selection handler, which rebinds the pin
                // list and resets the pin to index 0, so set this before SelerctedPinNumber.
                cbHardwarePinType.SelectedValue = value;
            }
        }

        public int SelerctedPinNumber
        {
            get
            {
                // Unboxing requires a selected pin; with no selection the cast throws.
                return (int)cbPinName.SelectedValue;
            }
            set
            {
                // Only pins in the list currently bound for the selected pin type can be matched.
                cbPinName.SelectedValue = value;
            }
        }
        public HardwarePurposeValue SelectedHardwarePurposeValue
        {
            get
            {
                return (HardwarePurposeValue)cbPinValue.SelectedValue;
            }
            set
            {
                cbPinValue.SelectedValue = value;
            }
        }




        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the whole control collapses all three combo boxes back into their text
            // blocks.
            cbHardwarePinType_MouseLeave(sender, e);
            cbPinName_MouseLeave(sender, e);
            cbPinValue_MouseLeave(sender, e);
        }
    }
}
