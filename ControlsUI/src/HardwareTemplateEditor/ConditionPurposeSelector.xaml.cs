/*
 * Hosts a control for editing one condition that targets either a system purpose or a hardware
 * pin. A combo selects the condition kind and shows one of two value selectors. The hardware
 * selector is built in code from input and output pin maps and placed in column 1 of the main
 * grid. A constructor can parse a condition string into the selectors, and ToString turns the
 * active selector back into text. Delete and value-change events from the selectors are re-raised
 * with this control as sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System;
using GalvoRia.Common.Enums;

namespace ControlsUI.HardwareTemplateEditor
{
    /// <summary>
    /// Interaction logic for ConditionPurposeSelector.xaml
    /// </summary>
    public partial class ConditionPurposeSelector : UserControl
    {
        #region Vars

        /// <summary>
        /// Created only by the constructors that take pin maps; the parameterless constructor
        /// leaves it null.
        /// </summary>
        HardwareConditionPurposeSelector hardwarePurposeValue;

        #endregion

        #region Constructors

        public ConditionPurposeSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The pin maps go to the hardware selector. It starts collapsed, so the system selector
        /// shows until the condition kind is set to Hardware.
        /// </summary>
        public ConditionPurposeSelector(Dictionary<int, string> pinIn, Dictionary<int, string> pinOut) : this()
        {
            hardwarePurposeValue = new HardwareConditionPurposeSelector(pinIn, pinOut) { Name = "hardwarePurposeValue", Visibility = Visibility.Collapsed };
            // The hardware selector's value changes are routed into the same forwarding handler as
            // the system selector's, so both reach ConditionPurposeValueSelectionChanged.
            hardwarePurposeValue.ConditionPurposeValueSelectionChanged += new SelectionChangedEventHandler(systemPurposeValue_ConditionPurposeValueSelectionChanged);
            hardwarePurposeValue.DeleteConditonValue += new CleanUpVirtualizedItemEventHandler(hardwarePurposeValue_DeleteConditonValue);
            Grid.SetColumn(hardwarePurposeValue, 1);
            
            grMain.Children.Add(hardwarePurposeValue);            
        }        

        /// <summary>
        /// Loads a saved condition string. Any text starting with the RecognizeNumber name is read
        /// as a system condition; all other text is read as a hardware pin condition.
        /// </summary>
        public ConditionPurposeSelector(string cond, Dictionary<int, string> pinIn, Dictionary<int, string> pinOut) : this(pinIn, pinOut)
        {     
            if (cond.StartsWith(SystemPurposeEvent.RecognizeNumber.ToString()))
            {
                systemPurposeValue.SelectedSystemPurposeEvent = SystemPurposeEvent.RecognizeNumber;                
                // Takes the part after the first colon, for example "RecognizeNumber:Name=Value"
                // gives "Name=Value". Without a colon, indexing [1] throws.
                string s = cond.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];                 
                string[] arrangment = s.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);                
                systemPurposeValue.SelectedSystemPurposeName = (SystemPurposeName)Enum.Parse(typeof(SystemPurposeName), arrangment[0]);
                // The value type depends on the name: token type and move direction have their own
                // enums, and every other name is parsed as a BoolValue. Enum.Parse throws if the
                // text is not a member.
                switch(systemPurposeValue.SelectedSystemPurposeName)
                {
                    case SystemPurposeName.CurentRecognizeTokenType:
                        systemPurposeValue.SelectedSystemPurposeValue = (CurentRecognizeTokenTypeValue)Enum.Parse(typeof(CurentRecognizeTokenTypeValue), arrangment[1]);
                        break;
                    case SystemPurposeName.MoveDirection:
                        systemPurposeValue.SelectedSystemPurposeValue = (MoveDirectionValue)Enum.Parse(typeof(MoveDirectionValue), arrangment[1]);
                        break;
                    default:
                        systemPurposeValue.SelectedSystemPurposeValue = (BoolValue)Enum.Parse(typeof(BoolValue), arrangment[1]);
                        break;
                }                
                // The condition kind is set last, after the chosen selector already holds the
                // parsed values.
                condPurposeType.SelectedConditionPurposeType = ConditionPurposeType.System;
                return;
            }            

            // A hardware condition has the form pin=value. For example, "InPin3=X" gives lf[0]
            // "InPin3" and lf[1] "X".
            string[] lf = cond.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
            if (lf[0].StartsWith(HardwarePinType.InPin.ToString()))
            {
                hardwarePurposeValue.SelectedHardwarePinType = HardwarePinType.InPin; 
                // Strips the pin type name to leave the number, so "InPin3" becomes 3. int.Parse
                // throws if anything else remains.
                hardwarePurposeValue.SelerctedPinNumber = int.Parse(lf[0].Replace(HardwarePinType.InPin.ToString(), string.Empty));
            }
            else
            {
                hardwarePurposeValue.SelectedHardwarePinType = HardwarePinType.OutPin; 
                hardwarePurposeValue.SelerctedPinNumber = int.Parse(lf[0].Replace(HardwarePinType.OutPin.ToString(), string.Empty));
            }            

            hardwarePurposeValue.SelectedHardwarePurposeValue = (HardwarePurposeValue)Enum.Parse(typeof(HardwarePurposeValue), lf[1]);
            condPurposeType.SelectedConditionPurposeType = ConditionPurposeType.Hardware;
        }
        
        #endregion

        #region Events

        /// <summary>
        /// Shows only the selector that matches the chosen kind. Other kinds leave the visibility
        /// unchanged.
        /// </summary>
        private void condPurposeType_ConditionPurposeTypeSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            switch (condPurposeType.SelectedConditionPurposeType)
            {
                case ConditionPurposeType.Hardware:
                    systemPurposeValue.Visibility = Visibility.Collapsed;
                    hardwarePurposeValue.Visibility = Visibility.Visible;
                    break;
                case ConditionPurposeType.System:
                    systemPurposeValue.Visibility = Visibility.Visible;
                    hardwarePurposeValue.Visibility = Visibility.Collapsed;
                    break;
            }                        
        }


        /// <summary>
        /// Pass the DeleteConditonValue on the system and hardware InternalContentSelector to the caller
        /// </summary>
        private void systemPurposeValue_DeleteConditonValue(object sender, CleanUpVirtualizedItemEventArgs e)
        {
            hardwarePurposeValue.ConditionPurposeValueSelectionChanged -= systemPurposeValue_ConditionPurposeValueSelectionChanged;
            hardwarePurposeValue.DeleteConditonValue -= hardwarePurposeValue_DeleteConditonValue;
            if (DeleteConditonValue != null)
            {
                DeleteConditonValue(this, e);
            }
        }


        /// <summary>
        /// Pass the DeleteConditonValue on the system and hardware InternalContentSelector to the caller
        /// </summary>
        private void hardwarePurposeValue_DeleteConditonValue(object sender, CleanUpVirtualizedItemEventArgs e)
        {
            // Unhooks this control from the hardware selector before forwarding. Later changes or
            // deletes from it are then ignored here.
            hardwarePurposeValue.ConditionPurposeValueSelectionChanged -= systemPurposeValue_ConditionPurposeValueSelectionChanged;
            hardwarePurposeValue.DeleteConditonValue -= hardwarePurposeValue_DeleteConditonValue;
            if (DeleteConditonValue != null)
            {
                DeleteConditonValue(this, e);
            }
        }


        public event CleanUpVirtualizedItemEventHandler DeleteConditonValue;
        
        
        public event SelectionChangedEventHandler ConditionPurposeValueSelectionChanged;
        /// <summary>
        /// Re-raises the selector's event with this control as sender and passes the original event
        /// args unchanged.
        /// </summary>
        private void systemPurposeValue_ConditionPurposeValueSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(ConditionPurposeValueSelectionChanged != null)
            {
                ConditionPurposeValueSelectionChanged(this, e);
            }
        }
        #endregion       

        /// <summary>
        /// Serializes by delegating to the visible kind's selector. An unrecognised kind gives an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            switch (condPurposeType.SelectedConditionPurposeType)
            {
                case ConditionPurposeType.Hardware:                    
                    return hardwarePurposeValue.ToString();

                case ConditionPurposeType.System:
                    return systemPurposeValue.ToString(); 

                default:
                    return String.Empty;
            }
        }


        #region Proprties
        /// <summary>
        /// Set the button box style 
        /// </summary>
        public Style ButtonBoxStyle
        {
            // Write-only property; the same style goes to both value selectors.
            set
            {
                systemPurposeValue.ButtonBoxStyle = value;
                hardwarePurposeValue.ButtonBoxStyle = value;
            }
        }


        /// <summary>
        /// Set the combo box style
        /// </summary>
        public Style ComboBoxStyle
        {
            set
            {
                systemPurposeValue.ComboBoxStyle = value;
                hardwarePurposeValue.ComboBoxStyle = value;
                // The combo style also goes to the condition kind selector. The button style does
                // not.
                condPurposeType.ComboBoxStyle = value;
            }
        }
        #endregion
    }
}
