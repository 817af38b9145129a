/*
 * A WPF control for choosing one system action from a fixed list of two, shown as a text label
 * that is swapped for a combo box while the mouse is over it. Picking an item copies its title
 * into the label, hides the combo and raises ActionPurposeValueSelectionChanged with this control
 * as sender; SelectedValue and ToString read the choice back.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalvoRia.Common.Enums;
using GalvoRia.Common.Enums.Extensions;

namespace ControlsUI.HardwareTemplateEditor
{
    /// <summary>
    /// Действие системного типа
    /// </summary>
    public partial class SystemActionSelector : UserControl
    {
        public event SelectionChangedEventHandler ActionPurposeValueSelectionChanged;

        /// <summary>
        /// Action mapped to its display title. It is bound as ItemsSource, so each item is a
        /// KeyValuePair and SelectedItem is cast to that type.
        /// </summary>
        Dictionary<SystemActionType, string> systemActionType = new Dictionary<SystemActionType, string>();

        public SystemActionSelector()
        {
            InitializeComponent();

            systemActionType.Add(SystemActionType.DelayOneSecond, SystemActionType.DelayOneSecond.GetTitle());
            systemActionType.Add(SystemActionType.SendRecognizeNumber, SystemActionType.SendRecognizeNumber.GetTitle());

            cbAction.ItemsSource = systemActionType;
            cbAction.SelectedIndex = 0;
        }

        private void txtAction_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            txtAction.Visibility = System.Windows.Visibility.Hidden;
            cbAction.Visibility = System.Windows.Visibility.Visible;

            e.Handled = true;
        }

        private void cbAction_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            txtAction.Visibility = System.Windows.Visibility.Visible;
            cbAction.Visibility = System.Windows.Visibility.Hidden;
            e.Handled = true;
        }

        private void cbAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The label comes back as soon as an item is picked, not only when the mouse leaves.
            txtAction.Visibility = System.Windows.Visibility.Visible;
            cbAction.Visibility = System.Windows.Visibility.Hidden;

            txtAction.Text = ((KeyValuePair<SystemActionType, string>)cbAction.SelectedItem).Value;

            if (this.ActionPurposeValueSelectionChanged != null)
            {
                this.ActionPurposeValueSelectionChanged(this, e);
            }
        }

        public SystemActionType SelectedValue
        {
            get
            {
                // Unboxing needs SelectedValue to be a SystemActionType; with nothing selected the
                // cast throws.
                return (SystemActionType)cbAction.SelectedValue;
            }
            set
            {
                cbAction.SelectedValue = value;
            }
        }

        public Style TextBlockStyle
        {
            get
            {
                return txtAction.Style;
            }
            set
            {
                txtAction.Style = value;
            }
        }
        public Style ComboBoxStyle
        {
            get
            {
                return cbAction.Style;
            }
            set
            {
                cbAction.Style = value;
            }
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving the whole control hides the combo and restores the label.
            this.cbAction_MouseLeave(sender, e);
        }

        public override string ToString()
        {
            // Returns the selected value's string form, for example the enum member name when
            // SelectedValue holds a SystemActionType; it throws if nothing is selected.
            return cbAction.SelectedValue.ToString();
        }
    }
}
