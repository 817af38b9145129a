/*
 * Shows a chosen logical condition, AND or OR, as text that turns into a drop-down while the
 * pointer is over it. The combo box is bound to a dictionary of condition to display title.
 * Picking an entry copies the title into the text block, swaps the combo back out and forwards the
 * change through ConditionPurposeValueSelectionChanged. Callers read the choice as an enum through
 * SelectedValue, or as text through SelectedConditionValue and ToString.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using GalvoRia.Common.Enums;
using GalvoRia.Common.Enums.Extensions;

namespace ControlsUI.HardwareTemplateEditor
{
    /// <summary>
    /// Interaction logic for ConditionSelector.xaml
    /// </summary>
    public partial class ConditionSelector : UserControl
    {
        /// <summary>
        /// Maps each condition to its display title; the combo box lists these key/value pairs, so
        /// SelectedItem is a KeyValuePair, as the cast in cbExpression_SelectionChanged expects.
        /// </summary>
        private Dictionary<Conditions, string> conditions = new Dictionary<Conditions, string>();

        public ConditionSelector()
        {
            InitializeComponent();
            conditions.Add(Conditions.AND, Conditions.AND.GetTitle());
            conditions.Add(Conditions.OR, Conditions.OR.GetTitle());
            cbExpression.ItemsSource = conditions;
            // Index 0 makes sure there is a selection from the start, so the getters below have a
            // value to read.
            cbExpression.SelectedIndex = 0;
        }

        public ConditionSelector(Conditions selectedCondition) : this()
        {
            // Runs after this(), replacing the default first entry with the caller's condition.
            cbExpression.SelectedValue = selectedCondition;
        }

        void txtExpression_MouseEnter(object sender, MouseEventArgs e)
        {
            txtExpression.Visibility = System.Windows.Visibility.Collapsed;
            cbExpression.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        void cbExpression_MouseLeave(object sender, MouseEventArgs e)
        {
            txtExpression.Visibility = System.Windows.Visibility.Visible;
            cbExpression.Visibility = System.Windows.Visibility.Collapsed;
            e.Handled = true;
        }

        public Conditions SelectedValue
        {
            // The cast assumes a selection exists and that SelectedValue holds a Conditions value;
            // with no selection the unboxing throws.
            get { return (Conditions)cbExpression.SelectedValue; }
        }

        public System.Windows.Style TextBlockStyle
        {
            get { return txtExpression.Style; }
            set { txtExpression.Style = value; }
        }
        public System.Windows.Style ComboBoxStyle
        {
            get { return cbExpression.Style; }
            set { cbExpression.Style = value; }
        }

        void cbExpression_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtExpression.Visibility = System.Windows.Visibility.Visible;
            cbExpression.Visibility = System.Windows.Visibility.Collapsed;
            // The text block shows the title, the Value half of the pair, not the enum name.
            txtExpression.Text = ((KeyValuePair<Conditions, string>)cbExpression.SelectedItem).Value;

            if (ConditionPurposeValueSelectionChanged != null)
            {
                ConditionPurposeValueSelectionChanged(this, e);
            }
        }

        public event SelectionChangedEventHandler ConditionPurposeValueSelectionChanged;
        
        public string SelectedConditionValue
        {
            get
            {
                // Throws if nothing is selected, and ToString below inherits that.
                return cbExpression.SelectedValue.ToString();
            }
        }

        public override string ToString()
        {
            return SelectedConditionValue;
        }

        /// <summary>
        /// Write-only; it sets the same combo box style as the ComboBoxStyle setter.
        /// </summary>
        public System.Windows.Style ButtonBoxStyle
        {
            set { cbExpression.Style = value; }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the whole control also hides the combo box, so the text block returns even
            // when the pointer leaves some other way.
            cbExpression_MouseLeave(sender, e);
        }

    }
}
