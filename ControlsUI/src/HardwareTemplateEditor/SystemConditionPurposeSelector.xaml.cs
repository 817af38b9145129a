/*
 * A WPF user control for editing one system condition as three linked choices: an event, a purpose
 * under that event, and a value whose list depends on the purpose. Each choice shows as a text
 * block that swaps to a combo box under the mouse and swaps back on leave or selection. Choosing
 * an event refills the purpose list and picks its first entry, and choosing a purpose refills the
 * value list the same way. Each selection handler raises ConditionPurposeValueSelectionChanged.
 * The triple can be read back as enum values or as an "event:purpose=value" string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using GalvoRia.Common.Enums;
using GalvoRia.Common.Enums.Extensions;

namespace ControlsUI.HardwareTemplateEditor
{
    /// <summary>
    /// Interaction logic for SystemConditionPurposeSelector.xaml
    /// </summary>
    public partial class SystemConditionPurposeSelector : UserControl
    {
        /// <summary>
        /// Event titles bound to cbSystemEvent; only RecognizeNumber is added, so it is the only
        /// event offered.
        /// </summary>
        private Dictionary<SystemPurposeEvent, string> systemPurposeEvents = new Dictionary<SystemPurposeEvent, string>();
        /// <summary>
        /// Purpose list per event, bound to cbConditionPurpose on event change; RecognizeNumber
        /// maps to the systemPurposeName instance itself, so its five entries are what appear.
        /// </summary>
        private Dictionary<SystemPurposeEvent, Dictionary<SystemPurposeName, string>> eventSystemPurposeNames = new Dictionary<SystemPurposeEvent, Dictionary<SystemPurposeName, string>>();
        /// <summary>
        /// Value lists chosen by the kind of purpose selected; the bool list serves every purpose
        /// without a list of its own.
        /// </summary>
        private Dictionary<MoveDirectionValue, string> moveDirectionValue = new Dictionary<MoveDirectionValue, string>();
        private Dictionary<CurentRecognizeTokenTypeValue, string> recognizeTokenTypeValue = new Dictionary<CurentRecognizeTokenTypeValue, string>();
        private Dictionary<BoolValue, string> boolValue = new Dictionary<BoolValue, string>();
        private Dictionary<SystemPurposeName, string> systemPurposeName = new Dictionary<SystemPurposeName, string>();

        public SystemConditionPurposeSelector()
        {
            // Must run before the named elements (imgDelete, cbSystemEvent and the rest) are
            // touched below.
            InitializeComponent();

            imgDelete.Source = ResourceImage.From(ControlsUI.Properties.Resources.DeleteRow);

            systemPurposeName.Add(SystemPurposeName.CurentRecognizeTokenType, SystemPurposeName.CurentRecognizeTokenType.GetTitle());
            systemPurposeName.Add(SystemPurposeName.IsDoubtfulToken, SystemPurposeName.IsDoubtfulToken.GetTitle());
            systemPurposeName.Add(SystemPurposeName.IsSuccessMoveDirection, SystemPurposeName.IsSuccessMoveDirection.GetTitle());
            systemPurposeName.Add(SystemPurposeName.IsTrustToken, SystemPurposeName.IsTrustToken.GetTitle());
            systemPurposeName.Add(SystemPurposeName.MoveDirection, SystemPurposeName.MoveDirection.GetTitle());
            
            // Added as a reference to the dictionary, so the entries added above are the ones
            // listed for RecognizeNumber.
            eventSystemPurposeNames.Add(SystemPurposeEvent.RecognizeNumber, systemPurposeName);

            systemPurposeEvents.Add(SystemPurposeEvent.RecognizeNumber, SystemPurposeEvent.RecognizeNumber.GetTitle());

            recognizeTokenTypeValue.Add(CurentRecognizeTokenTypeValue.KnownToken, CurentRecognizeTokenTypeValue.KnownToken.GetTitle());
            recognizeTokenTypeValue.Add(CurentRecognizeTokenTypeValue.UnknownToken, CurentRecognizeTokenTypeValue.UnknownToken.GetTitle());

            moveDirectionValue.Add(MoveDirectionValue.FromAboveInBottom, MoveDirectionValue.FromAboveInBottom.GetTitle());
            moveDirectionValue.Add(MoveDirectionValue.FromBelowUp, MoveDirectionValue.FromBelowUp.GetTitle());
            moveDirectionValue.Add(MoveDirectionValue.Unknown, MoveDirectionValue.Unknown.GetTitle());

            boolValue.Add(BoolValue.@false, BoolValue.@false.GetTitle());
            boolValue.Add(BoolValue.@true, BoolValue.@true.GetTitle());

            // Binding a Dictionary makes each item a KeyValuePair, which is the type every handler
            // casts SelectedItem to.
            cbSystemEvent.ItemsSource = systemPurposeEvents;
            // Moving from no selection to the first event goes through
            // cbSystemEvent_SelectionChanged, which fills the purpose list and, through it, the
            // value list.
            cbSystemEvent.SelectedIndex = 0;
        }

        private void txtConditionPurpose_MouseEnter(object sender, MouseEventArgs e)
        {
            txtConditionPurpose.Visibility = System.Windows.Visibility.Hidden;
            cbConditionPurpose.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbConditionPurpose_MouseLeave(object sender, MouseEventArgs e)
        {
            cbConditionPurpose.Visibility = System.Windows.Visibility.Hidden;
            txtConditionPurpose.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbConditionPurpose_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbConditionPurpose.Visibility = System.Windows.Visibility.Hidden;
            txtConditionPurpose.Visibility = System.Windows.Visibility.Visible;
            // The text block shows the title, the dictionary Value, while the key stays in the
            // combo box.
            txtConditionPurpose.Text = ((KeyValuePair<SystemPurposeName, string>)cbConditionPurpose.SelectedItem).Value;

            var selectedItem = (KeyValuePair<SystemPurposeName, string>)cbConditionPurpose.SelectedItem;
            // CurentRecognizeTokenType and MoveDirection get their own lists; IsDoubtfulToken,
            // IsSuccessMoveDirection and IsTrustToken fall to true/false. The same switch appears
            // in cbConditionPurposeValue_SelectionChanged and SelectedSystemPurposeValue, and all
            // three must agree or their KeyValuePair casts throw.
            switch (selectedItem.Key)
            {
                case SystemPurposeName.CurentRecognizeTokenType:
                    cbConditionPurposeValue.ItemsSource = recognizeTokenTypeValue;
                    break;
                case SystemPurposeName.MoveDirection:
                    cbConditionPurposeValue.ItemsSource = moveDirectionValue;
                    break;
                default:
                    cbConditionPurposeValue.ItemsSource = boolValue;
                    break;
            }
            // Picks the first entry of the new list so the value text and SelectedValue follow the
            // purpose change.
            cbConditionPurposeValue.SelectedIndex = 0;

            // Subscribers receive this control as sender with the combo box's own event args.
            if (ConditionPurposeValueSelectionChanged != null)
            {
                this.ConditionPurposeValueSelectionChanged(this, e);
            }
        }

        private void txtSystemEvent_MouseEnter(object sender, MouseEventArgs e)
        {
            txtSystemEvent.Visibility = System.Windows.Visibility.Hidden;
            cbSystemEvent.Visibility = System.Windows.Visibility.Visible; ;
            e.Handled = true;
        }

        private void cbSystemEvent_MouseLeave(object sender, MouseEventArgs e)
        {
            cbSystemEvent.Visibility = System.Windows.Visibility.Hidden;
            txtSystemEvent.Visibility = System.Windows.Visibility.Visible; ;
            e.Handled = true;
        }

        private void cbSystemEvent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbSystemEvent.Visibility = System.Windows.Visibility.Hidden;
            txtSystemEvent.Visibility = System.Windows.Visibility.Visible; ;
            txtSystemEvent.Text = ((KeyValuePair<SystemPurposeEvent, string>)cbSystemEvent.SelectedItem).Value;
            // The indexer throws KeyNotFoundException for an event with no purpose list in
            // eventSystemPurposeNames.
            cbConditionPurpose.ItemsSource = eventSystemPurposeNames[((KeyValuePair<SystemPurposeEvent, string>)cbSystemEvent.SelectedItem).Key];
            // Choosing the first purpose makes cbConditionPurpose_SelectionChanged refill the
            // value list for it.
            cbConditionPurpose.SelectedIndex = 0;

            if (ConditionPurposeValueSelectionChanged != null)
            {
                this.ConditionPurposeValueSelectionChanged(this, e);
            }
        }

        private void txtConditionPurposeValue_MouseEnter(object sender, MouseEventArgs e)
        {
            txtConditionPurposeValue.Visibility = System.Windows.Visibility.Hidden;
            cbConditionPurposeValue.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbConditionPurposeValue_MouseLeave(object sender, MouseEventArgs e)
        {
            cbConditionPurposeValue.Visibility = System.Windows.Visibility.Hidden;
            txtConditionPurposeValue.Visibility = System.Windows.Visibility.Visible;
            e.Handled = true;
        }

        private void cbConditionPurposeValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbConditionPurposeValue.Visibility = System.Windows.Visibility.Hidden;
            txtConditionPurposeValue.Visibility = System.Windows.Visibility.Visible;

            // The selection can be null, for example while the list is being swapped; unboxing
            // null to a KeyValuePair would throw.
            if (cbConditionPurposeValue.SelectedItem == null)
            {
                return;
            }

            // The item type of the value combo depends on the current purpose, so the purpose is
            // read first to choose the cast.
            var selectedPurpose = (KeyValuePair<SystemPurposeName, string>)cbConditionPurpose.SelectedItem;
            switch (selectedPurpose.Key)
            {
                case SystemPurposeName.CurentRecognizeTokenType:
                    txtConditionPurposeValue.Text = ((KeyValuePair<CurentRecognizeTokenTypeValue, string>)cbConditionPurposeValue.SelectedItem).Value;
                    break;
                case SystemPurposeName.MoveDirection:
                    txtConditionPurposeValue.Text = ((KeyValuePair<MoveDirectionValue, string>)cbConditionPurposeValue.SelectedItem).Value;
                    break;
                default:
                    txtConditionPurposeValue.Text = ((KeyValuePair<BoolValue, string>)cbConditionPurposeValue.SelectedItem).Value;
                    break;
            }

            if (ConditionPurposeValueSelectionChanged != null)
            {
                this.ConditionPurposeValueSelectionChanged(this, e);
            }
        }


        public Style ButtonBoxStyle
        {
            set
            {
                this.btnDelete.Style = value;
            }
            get
            {
                return this.btnDelete.Style;
            }
        }

        /// <summary>
        /// The setter styles all three combo boxes, but the getter returns only the value combo's
        /// style.
        /// </summary>
        public Style ComboBoxStyle
        {
            set
            {
                this.cbConditionPurposeValue.Style = value;
                this.cbSystemEvent.Style = value;
                this.cbConditionPurpose.Style = value;
            }
            get
            {
                return this.cbConditionPurposeValue.Style;
            }
        }

        /// <summary>
        /// Same pattern as ComboBoxStyle: set on all three text blocks, read from the value text
        /// block.
        /// </summary>
        public Style TextBlockStyle
        {
            set
            {
                this.txtConditionPurposeValue.Style = value;
                this.txtSystemEvent.Style = value;
                this.txtConditionPurpose.Style = value;
            }
            get
            {
                return this.txtConditionPurposeValue.Style;
            }
        }

        /// <summary>
        /// Raised with null event args, so handlers must not read them.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (DeleteConditonValue != null)
            {
                this.DeleteConditonValue(this, null);
            }
        }
        public event CleanUpVirtualizedItemEventHandler DeleteConditonValue;

        /// <summary>
        /// Raised by all three selection handlers, so one change can trigger it several times.
        /// </summary>
        public event SelectionChangedEventHandler ConditionPurposeValueSelectionChanged;

        public string SelectedPurposeValue
        {
            get
            {
                // The casts in the properties below require SelectedValue to be the enum key, so
                // the string reads e.g. RecognizeNumber:IsTrustToken=true, with any "@" removed
                // from the value. It throws NullReferenceException if any combo has no selection.
                return string.Format("{0}:{1}={2}", this.cbSystemEvent.SelectedValue.ToString(), this.cbConditionPurpose.SelectedValue.ToString(), this.cbConditionPurposeValue.SelectedValue.ToString().Replace("@", string.Empty)); ;
            }
        }

        public override string ToString()
        {
            return SelectedPurposeValue;
        }

        public SystemPurposeEvent SelectedSystemPurposeEvent
        {
            get
            {
                return (SystemPurposeEvent)cbSystemEvent.SelectedValue;
            }
            set 
            {
                // Setting this resets the purpose and value to the first entries of their lists,
                // so set event, then purpose, then value.
                cbSystemEvent.SelectedValue = value;
            }
        }

        public SystemPurposeName SelectedSystemPurposeName
        {
            get
            {
                return (SystemPurposeName)cbConditionPurpose.SelectedValue;
            }
            set
            {
                // Changing the purpose resets the value to the first entry of its new list, so set
                // the value after this.
                cbConditionPurpose.SelectedValue = value;
            }
        }

        public object SelectedSystemPurposeValue
        {
            get
            {
                // All branches return the same selection; only its boxed enum type differs,
                // following the purpose.
                switch ((SystemPurposeName)cbConditionPurpose.SelectedValue)
                {
                    case SystemPurposeName.CurentRecognizeTokenType:
                        return cbConditionPurposeValue.SelectedValue;
                    case SystemPurposeName.MoveDirection:
                        return cbConditionPurposeValue.SelectedValue;
                    default:
                        return cbConditionPurposeValue.SelectedValue;
                }
            }
            set
            {
                // value must be a boxed enum matching the current purpose; e.g. a BoolValue given
                // while MoveDirection is selected throws InvalidCastException.
                switch ((SystemPurposeName)cbConditionPurpose.SelectedValue)
                {
                    case SystemPurposeName.CurentRecognizeTokenType:
                        cbConditionPurposeValue.SelectedValue = (CurentRecognizeTokenTypeValue)value;
                        break;
                    case SystemPurposeName.MoveDirection:
                        cbConditionPurposeValue.SelectedValue = (MoveDirectionValue)value;
                        break;
                    default:
                        cbConditionPurposeValue.SelectedValue = (BoolValue)value;
                        break;
                }
            }
        }

        /// <summary>
        /// Leaving the whole control swaps every combo box back to its text block by reusing the
        /// three leave handlers, which also set e.Handled.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            cbConditionPurpose_MouseLeave(sender, e);
            cbSystemEvent_MouseLeave(sender, e);
            cbConditionPurposeValue_MouseLeave(sender, e);
        }
    }
}
