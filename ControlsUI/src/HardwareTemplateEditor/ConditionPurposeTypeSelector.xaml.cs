/*
 * Lets the user pick a condition purpose type, System or Hardware. The current title shows in a
 * TextBlock, and a ComboBox is swapped in while the mouse is over it. The ComboBox lists a
 * dictionary of each type with its title. A selection change swaps the controls back, copies the
 * chosen title into the TextBlock and re-raises the change as
 * ConditionPurposeTypeSelectionChanged.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalvoRia.Common.Enums;
using GalvoRia.Common.Enums.Extensions;
namespace ControlsUI.HardwareTemplateEditor
{
    /// <summary>
    /// Interaction logic for ConditionPurposeTypeSelector.xaml
    /// </summary>
    public partial class ConditionPurposeTypeSelector : UserControl
    {
        #region Constructor
        public ConditionPurposeTypeSelector()
        {
            InitializeComponent();
            // Entries are added System first, then Hardware, and index 0 is selected below, so
            // System is the starting choice.
            conditionsPurposeType.Add(ConditionPurposeType.System, ConditionPurposeType.System.GetTitle());
            conditionsPurposeType.Add(ConditionPurposeType.Hardware, ConditionPurposeType.Hardware.GetTitle());
            cbConditionPurposeTypeSeelector.ItemsSource = conditionsPurposeType;
            cbConditionPurposeTypeSeelector.SelectedIndex = 0;
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Represents selected condition purpose type (system or hardware)
        /// </summary>
        public ConditionPurposeType SelectedConditionPurposeType
        {
            get
            {
                // Casts SelectedValue straight to the enum, so this only works while that value is
                // the dictionary key rather than the whole pair.
                return (ConditionPurposeType)cbConditionPurposeTypeSeelector.SelectedValue;
            }
            set
            {
                // Maps Hardware to the second entry and any other value to index 0, the System
                // entry.
                cbConditionPurposeTypeSeelector.SelectedIndex = (value == ConditionPurposeType.Hardware) ? 1 : 0;
            }
        }
        /// <summary>
        /// Occurs when ConditionPurposeType selection is changed
        /// </summary>
        public event SelectionChangedEventHandler ConditionPurposeTypeSelectionChanged;

        /// <summary>
        /// Getter/setter for combobox style.
        /// </summary>
        public System.Windows.Style ComboBoxStyle
        {
            get
            {
                return cbConditionPurposeTypeSeelector.Style;
            }
            set
            {
                cbConditionPurposeTypeSeelector.Style = value;
            }
        }
        /// <summary>
        /// Getter/setter for TextBlock style.
        /// </summary>
        public System.Windows.Style TextBlockStyle
        {
            get
            {
                return txtConditionPurposeTypeSeelector.Style;
            }
            set
            {
                txtConditionPurposeTypeSeelector.Style = value;
            }
        }
        #endregion
        #region Events
        private void txtConditionPurposeTypeSeelector_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hidden, unlike Collapsed, keeps the TextBlock's layout space, so swapping in the
            // ComboBox does not shift neighbouring controls.
            cbConditionPurposeTypeSeelector.Visibility = Visibility.Visible;
            txtConditionPurposeTypeSeelector.Visibility = Visibility.Hidden;
        }

        private void cbConditionPurposeTypeSeelector_MouseLeave(object sender, MouseEventArgs e)
        {
            // Swaps back when the pointer leaves the ComboBox, the control that is visible at that
            // point.
            txtConditionPurposeTypeSeelector.Visibility = Visibility.Visible;
            cbConditionPurposeTypeSeelector.Visibility = Visibility.Hidden;
        }

        private void cbConditionPurposeTypeSeelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbConditionPurposeTypeSeelector.Visibility = Visibility.Hidden;
            txtConditionPurposeTypeSeelector.Visibility = Visibility.Visible;
            // The items come from the dictionary, so SelectedItem is a KeyValuePair whose Value is
            // the display title.
            txtConditionPurposeTypeSeelector.Text = ((KeyValuePair<ConditionPurposeType, string>)cbConditionPurposeTypeSeelector.SelectedItem).Value;
            if (ConditionPurposeTypeSelectionChanged != null)
                ConditionPurposeTypeSelectionChanged(this, e);
        }
        #endregion
        #region Private Fileds
        /// <summary>
        /// Maps each purpose type to its display title and serves as the ComboBox item source.
        /// </summary>
        Dictionary<ConditionPurposeType, string> conditionsPurposeType = new Dictionary<ConditionPurposeType, string>();
        #endregion
    }
}
