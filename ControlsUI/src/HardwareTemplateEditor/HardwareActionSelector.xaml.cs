/*
 * A WPF control for choosing one hardware action in three parts: pin type (input or output), pin
 * number and pin value. Each part is a text label that gives way to a combo box while the mouse is
 * over it. The constructors fill lookup dictionaries and bind them to the combo boxes. Changing
 * the pin type rebinds the pin-name combo to the input or output list and reselects its first
 * entry. Each selection handler copies the chosen title into its label, hides the combo and raises
 * ActionSelectionChanged. The choice is read back through typed properties or as one string from
 * SelectedActionValue.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalvoRia.Common.Enums;
using GalvoRia.Common.Enums.Extensions;

namespace ControlsUI.HardwareTemplateEditor
{
    /// <summary>
    /// Действие относящееся к железу / устройству
    /// </summary>
    public partial class HardwareActionSelector : UserControl
    {
        /// <summary>
        /// Raised after a selection change in any of the three combos. Pin-type and pin-name
        /// changes pass on the handler's own sender, while a pin-value change passes this control.
        /// </summary>
        public event SelectionChangedEventHandler ActionSelectionChanged;

        /// <summary>
        /// Enum values mapped to display titles. They are used directly as ItemsSource, so each
        /// combo item is a KeyValuePair, and the handlers cast SelectedItem to that type.
        /// </summary>
        Dictionary<HardwarePinType, string> hardwarePinType = new Dictionary<HardwarePinType, string>();
        Dictionary<HardwareActionValue, string> hardwarePinValue = new Dictionary<HardwareActionValue, string>();

        /// <summary>
        /// Pin number mapped to display name. The parameterless constructor fills inputs 1..5 and
        /// outputs 1..16, and the other constructor may replace either dictionary.
        /// </summary>
        Dictionary<int, string> pinInNames = new Dictionary<int, string>();
        Dictionary<int, string> pinOutNames = new Dictionary<int, string>();

        public HardwareActionSelector()
        {
            InitializeComponent();

            for (int i = 1; i <= 5; i++)
            {
                pinInNames.Add(i, string.Format("Вход №{0}", i));
            }
            for (int i = 1; i <= 16; i++)
            {
                pinOutNames.Add(i, string.Format("Выход №{0}", i));
            }

            // The pin-value and pin-type combos start on their first entry. cbPinName gets a list
            // only in the pin-type selection handler and in the second constructor.
            hardwarePinValue.Add(HardwareActionValue.@false, HardwareActionValue.@false.GetTitle());
            hardwarePinValue.Add(HardwareActionValue.@true, HardwareActionValue.@true.GetTitle());
            cbPinValue.ItemsSource = hardwarePinValue;
            cbPinValue.SelectedIndex = 0;

            hardwarePinType.Add(HardwarePinType.InPin, HardwarePinType.InPin.GetTitle());
            hardwarePinType.Add(HardwarePinType.OutPin, HardwarePinType.OutPin.GetTitle());
            cbHardwarePinType.ItemsSource = hardwarePinType;
            cbHardwarePinType.SelectedIndex = 0;
        }

        /// <summary>
        /// Действие связанное с устройством, по указанному названию пина(входа\выхода)
        /// </summary>
        /// <param name="pinIn">Входящие пины. Если пусто, то используется стандартный набор</param>
        /// <param name="pinOut">Исходящие пины. Если пусто, то используется стандартный набор</param>
        public HardwareActionSelector(Dictionary<int, string> pinIn, Dictionary<int, string> pinOut)
            : this()
        {
            // A null or empty dictionary keeps the default set. A non-empty one is stored by
            // reference, not copied. For example, an empty input dictionary with a 4-entry output
            // dictionary gives inputs 1..5 and those 4 outputs.
            if (pinIn != null && pinIn.Count > 0)
            {
                this.pinInNames = pinIn;
            }
            if (pinOut != null && pinOut.Count > 0)
            {
                this.pinOutNames = pinOut;
            }

            // Rebinds the pin-name list to match the current pin type, because a list bound during
            // this() still refers to the default dictionaries. Index 0 then picks the first
            // supplied pin.
            if (SelectedHardwarePinType == HardwarePinType.OutPin)
                cbPinName.ItemsSource = pinOutNames;
            else
                cbPinName.ItemsSource = pinInNames;
            cbPinName.SelectedIndex = 0;
        }

        /// <summary>
        /// стиль для комбо-боксов
        /// </summary>
        public Style ComboBoxStyle
        {
            get
            {
                // Only the pin-type combo's style is read back, while the setter applies the value
                // to all three combos.
                return cbHardwarePinType.Style;
            }
            set
            {
                cbHardwarePinType.Style = value;
                cbPinName.Style = value;
                cbPinValue.Style = value;
            }
        }
        /// <summary>
        /// стиль для текстовых меток
        /// </summary>
        public Style TextBlockStyle
        {
            get
            {
                return txtHardwarePinType.Style;
            }
            set
            {
                txtHardwarePinType.Style = value;
                txtPinName.Style = value;
                txtPinValue.Style = value;
            }
        }

        /// <summary>
        /// При наведении на текст поля, нужно показать комбо-бокс вместо него
        /// </summary>
        private void txtHardwarePinType_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hidden rather than Collapsed keeps the label's layout space, so swapping it with the
            // combo does not shift neighbouring elements.
            txtHardwarePinType.Visibility = System.Windows.Visibility.Hidden;
            cbHardwarePinType.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbHardwarePinType_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            cbHardwarePinType.Visibility = System.Windows.Visibility.Hidden;
            txtHardwarePinType.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbHardwarePinType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Hiding the combo here brings the label back as soon as a choice is made, even while
            // the mouse is still over it.
            cbHardwarePinType.Visibility = System.Windows.Visibility.Hidden;
            txtHardwarePinType.Visibility = System.Windows.Visibility.Visible;

            txtHardwarePinType.Text = ((KeyValuePair<HardwarePinType, string>)cbHardwarePinType.SelectedItem).Value;

            // Binds pin names to the list for the new pin type. Any other enum value leaves the
            // current list in place.
            switch (((KeyValuePair<HardwarePinType, string>)cbHardwarePinType.SelectedItem).Key)
            {
                case HardwarePinType.InPin: cbPinName.ItemsSource = pinInNames;
                    break;
                case HardwarePinType.OutPin: cbPinName.ItemsSource = pinOutNames;
                    break;
                default:
                    break;
            }
            // Replacing ItemsSource clears the selection, so index 0 makes the new list start at
            // its first pin instead of showing nothing.
            cbPinName.SelectedIndex = 0;

            if (this.ActionSelectionChanged != null)
            {
                this.ActionSelectionChanged(sender, e);
            }
        }

        private void txtPinName_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            txtPinName.Visibility = System.Windows.Visibility.Hidden;
            cbPinName.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbPinName_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            cbPinName.Visibility = System.Windows.Visibility.Hidden;
            txtPinName.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbPinName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbPinName.Visibility = System.Windows.Visibility.Hidden;
            txtPinName.Visibility = System.Windows.Visibility.Visible;

            // After an ItemsSource swap the selection can arrive here as null. The method then
            // returns after hiding the combo, without updating the label or raising the event.
            if (cbPinName.SelectedItem == null) return;
            
            txtPinName.Text = ((KeyValuePair<int, string>)cbPinName.SelectedItem).Value;

            if (this.ActionSelectionChanged != null)
            {
                this.ActionSelectionChanged(sender, e);
            }
        }

        private void txtPinValue_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            txtPinValue.Visibility = System.Windows.Visibility.Hidden;
            cbPinValue.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbPinValue_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            cbPinValue.Visibility = System.Windows.Visibility.Hidden;
            txtPinValue.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbPinValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbPinValue.Visibility = System.Windows.Visibility.Hidden;
            txtPinValue.Visibility = System.Windows.Visibility.Visible;

            // The cast assumes an item is selected; unboxing a null SelectedItem to the
            // KeyValuePair would throw.
            txtPinValue.Text = ((KeyValuePair<HardwareActionValue, string>)cbPinValue.SelectedItem).Value;

            if (this.ActionSelectionChanged != null)
            {
                this.ActionSelectionChanged(this, e);
            }
        }

        /// <summary>
        /// Свойство возвращающее текущее значение действия
        /// </summary>
        public string SelectedActionValue
        {
            get
            {
                // Joins pin type, pin number and value with no separator before "=". For example,
                // with OutPin, 3 and true selected the result is "OutPin3=true". If any combo has
                // no selected value, the ToString call on null throws.
                return string.Format("{0}{1}={2}",
                cbHardwarePinType.SelectedValue.ToString(),
                cbPinName.SelectedValue.ToString(),
                cbPinValue.SelectedValue.ToString().Replace("@", string.Empty));
            }
        }

        public override string ToString()
        {
            return SelectedActionValue;
        }

        /// <summary>
        /// Выбранный тип пина (входящий или исходящий)
        /// </summary>
        public HardwarePinType SelectedHardwarePinType
        {
            get
            {
                // Unboxing needs SelectedValue to hold a HardwarePinType; with no selection the
                // cast throws.
                return (HardwarePinType)cbHardwarePinType.SelectedValue;
            }
            set
            {
                cbHardwarePinType.SelectedValue = value;
            }
        }

        /// <summary>
        /// Выбранный в списке номер пина
        /// </summary>
        public int SelerctedPinNumber
        {
            get
            {
                // Unboxing needs SelectedValue to hold an int pin number; with no selection the
                // cast throws.
                return (int)cbPinName.SelectedValue;
            }
            set
            {
                cbPinName.SelectedValue = value;
            }
        }
        /// <summary>
        /// Выбранное значение пина
        /// </summary>
        public HardwareActionValue SelectedHardwarePurposeValue
        {
            get
            {
                return (HardwareActionValue)cbPinValue.SelectedValue;
            }
            set
            {
                cbPinValue.SelectedValue = value;
            }
        }

        /// <summary>
        /// Скрываем все комбо-боксы при выходе курсора за пределы контрола
        /// </summary>
        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restores all three labels when the pointer leaves the whole control, so no combo
            // stays shown; each call also marks e as handled.
            this.cbHardwarePinType_MouseLeave(sender, e);
            this.cbPinName_MouseLeave(sender, e);
            this.cbPinValue_MouseLeave(sender, e);
        }
    }
}
