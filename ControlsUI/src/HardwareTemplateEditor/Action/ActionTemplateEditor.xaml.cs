/*
 * Builds a comma-separated list of ActionSelector controls inside wpMainEditor and turns it into
 * an expression string, or rebuilds the list from such a string. Selectors and comma TextBlocks
 * are always inserted before the panel's trailing child, so children run selector, comma,
 * selector, with that child kept last. The first selector's purpose type is stored in
 * curentConditionPurposeType and picks the expression prefix. While more than one selector exists,
 * the first one's purpose-type choice is locked. Deletions and selection changes from selectors
 * are handled here, then re-raised as this control's own events.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalvoRia.Common.Enums;

namespace ControlsUI.HardwareTemplateEditor.Action
{
    /// <summary>
    /// Interaction logic for ActionTemplateEditor.xaml
    /// </summary>
    public partial class ActionTemplateEditor : UserControl
    {
        #region Fileds
        /// <summary>
        /// Backs ComboBoxStyle so that selectors created later get the same style through
        /// this.ComboBoxStyle.
        /// </summary>
        private Style cbStyle;

        //pins
        Dictionary<int, string> pinInNames = new Dictionary<int, string>();
        /// <summary>
        /// Together with pinInNames, handed to every ActionSelector this control creates; both stay
        /// empty when the parameterless constructor is used.
        /// </summary>
        Dictionary<int, string> pinOutNames = new Dictionary<int, string>();
        #endregion

        #region Constructor
        public ActionTemplateEditor()
        {
            InitializeComponent();
            imgEdit.Source = ResourceImage.From(Properties.Resources.EditRow);
        }

        /// <summary>
        /// Stores the given dictionary references rather than copies, so every selector created
        /// later shares these same instances.
        /// </summary>
        public ActionTemplateEditor(Dictionary<int, string> pinIn, Dictionary<int, string> pinOut)
            : this() 
        {
            pinInNames = pinIn;
            pinOutNames = pinOut;
        }
        #endregion
        #region Events
        /// <summary>
        /// The first selector is built from the pin names alone and sets the stored purpose type.
        /// Each later one is preceded by a comma TextBlock, receives the stored purpose type, and
        /// locks the first selector's choice.
        /// </summary>
        private void btnAddActionElement_Click(object sender, RoutedEventArgs e)
        {
            if (wpMainEditor.Children.Count == 1)
            {
                // Inserting at Count - 1 keeps the trailing child last, so the new selector ends
                // up at Count - 2, which is where the subscriptions below look for it.
                wpMainEditor.Children.Insert(wpMainEditor.Children.Count - 1, new ActionSelector(pinInNames, pinOutNames)
                                                                            {
                                                                                ButtonBoxStyle = this.ButtonBoxStyle, 
                                                                                ComboBoxStyle = this.ComboBoxStyle
                                                                            });
                (wpMainEditor.Children[wpMainEditor.Children.Count - 2] as ActionSelector).DeleteActionValue += ActionTemplateEditor_DeleteActionValue;
                (wpMainEditor.Children[wpMainEditor.Children.Count - 2] as ActionSelector).ActionSelectionChanged += ActionTemplateEditor_ActionSelectionChanged;
                curentConditionPurposeType = (wpMainEditor.Children[0] as ActionSelector).SelectedConditionPurposeType;
            }
            else
            {
                wpMainEditor.Children.Insert(wpMainEditor.Children.Count - 1, new TextBlock() { Text = ",", Style = TextBlockStyle });
                wpMainEditor.Children.Insert(wpMainEditor.Children.Count - 1, new ActionSelector(curentConditionPurposeType, pinInNames, pinOutNames)
                {
                    ButtonBoxStyle = this.ButtonBoxStyle,
                    ComboBoxStyle = this.ComboBoxStyle
                });
                (wpMainEditor.Children[wpMainEditor.Children.Count - 2] as ActionSelector).DeleteActionValue += ActionTemplateEditor_DeleteActionValue;
                (wpMainEditor.Children[wpMainEditor.Children.Count - 2] as ActionSelector).ActionSelectionChanged += ActionTemplateEditor_ActionSelectionChanged;
                (wpMainEditor.Children[0] as ActionSelector).IsPurposeTypeEnable = false;
            }
            // With n selectors the panel holds n selectors, n - 1 commas and the trailing child,
            // 2n children in all. The button stays visible up to 9 selectors and collapses once
            // the 10th is added (20 children).
            if (wpMainEditor.Children.Count < 20)
                btnAddActionElement.Visibility = Visibility.Visible;
            else
                btnAddActionElement.Visibility = Visibility.Collapsed;
        }
        #endregion
        #region Public Properties

        public Style ButtonBoxStyle
        {
            get
            {
                return btnAddActionElement.Style;
            }
            // Applies the style to each Button child and passes it to each ActionSelector child,
            // while the getter reads it from btnAddActionElement.
            set
            {
                foreach (var item in wpMainEditor.Children)
                {
                    if (item is Button)
                        (item as Button).Style = value;
                    if (item is ActionSelector)
                        (item as ActionSelector).ButtonBoxStyle = value;
                }
            }
        }
        public Style ComboBoxStyle
        {
            get
            {
                return cbStyle;
            }
            // Restyles existing selectors and keeps the value in cbStyle for selectors added
            // later.
            set
            {
                foreach (var item in wpMainEditor.Children)
                {
                    if (item is ActionSelector)
                        (item as ActionSelector).ComboBoxStyle = value;
                }
                cbStyle = value;
            }
        }
        /// <summary>
        /// Applied to comma separators only when they are inserted, so changing it does not restyle
        /// separators already in the panel.
        /// </summary>
        public Style TextBlockStyle { get; set; }

        public bool IsExpressionValid
        {
            get
            {
                // True once at least one selector sits before the trailing child.
                return wpMainEditor.Children.Count > 1;
            }
        }
        public string ExpressionString
        {
            get
            {
                if (wpMainEditor.Children.Count > 1)
                {
                    // Joins each selector's ToString() with ", ", removes the leading separator
                    // and wraps the result in the prefix for the stored type. For selectors "a"
                    // and "b" of Hardware type this gives "{Hardware:PORT(a, b)}". Any type other
                    // than System takes the Hardware prefix.
                    var param = new System.Text.StringBuilder();
                    for (int i = 0; i < wpMainEditor.Children.Count - 1; i++)
                    {
                        if (wpMainEditor.Children[i] is ActionSelector)
                        {
                            param.Append(", ");
                            param.Append(wpMainEditor.Children[i].ToString());
                        }
                    }
                    param.Remove(0, 2);
                    param.Append(")}");
                    return (curentConditionPurposeType == ConditionPurposeType.System ? 
                        "{LocalSystem:RecognizeService%IP%INDEX(" : "{Hardware:PORT(") + param.ToString();
                }
                return string.Empty;
            }
            set
            {
                // Strips both prefixes and the closing ")}", then splits on commas and skips empty
                // pieces. Each piece keeps any leading space left by ", " and goes as-is to a new
                // ActionSelector. A null value throws here. New selectors are added after any
                // selectors already in the panel.
                var values = value.Replace("{LocalSystem:RecognizeService%IP%INDEX(", string.Empty).Replace("{Hardware:PORT(", string.Empty).Replace(")}", string.Empty).Split(new [] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in values)
                {
                    if (wpMainEditor.Children.Count == 1)
                    {
                        wpMainEditor.Children.Insert(wpMainEditor.Children.Count - 1, new ActionSelector(item, pinInNames, pinOutNames)
                        {
                            ButtonBoxStyle = this.ButtonBoxStyle,
                            ComboBoxStyle = this.ComboBoxStyle
                        });
                        (wpMainEditor.Children[wpMainEditor.Children.Count - 2] as ActionSelector).DeleteActionValue += ActionTemplateEditor_DeleteActionValue;
                        (wpMainEditor.Children[wpMainEditor.Children.Count - 2] as ActionSelector).ActionSelectionChanged += ActionTemplateEditor_ActionSelectionChanged;
                        curentConditionPurposeType = (wpMainEditor.Children[0] as ActionSelector).SelectedConditionPurposeType;
                    }
                    else
                    {
                        wpMainEditor.Children.Insert(wpMainEditor.Children.Count - 1, new TextBlock() { Text = ",", Style = TextBlockStyle });
                        // Later selectors here are built from their own text piece rather than
                        // from curentConditionPurposeType.
                        wpMainEditor.Children.Insert(wpMainEditor.Children.Count - 1, new ActionSelector(item, pinInNames, pinOutNames)
                        {
                            ButtonBoxStyle = this.ButtonBoxStyle,
                            ComboBoxStyle = this.ComboBoxStyle
                        });
                        (wpMainEditor.Children[wpMainEditor.Children.Count - 2] as ActionSelector).DeleteActionValue += ActionTemplateEditor_DeleteActionValue;
                        (wpMainEditor.Children[wpMainEditor.Children.Count - 2] as ActionSelector).ActionSelectionChanged += ActionTemplateEditor_ActionSelectionChanged;
                        (wpMainEditor.Children[0] as ActionSelector).IsPurposeTypeEnable = false;
                    }
                }
                if (wpMainEditor.Children.Count < 20)
                    btnAddActionElement.Visibility = Visibility.Visible;
                else
                    btnAddActionElement.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
        #region Private Methods

        void ActionTemplateEditor_ActionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a lone selector (two children with the trailing one) updates the stored purpose
            // type, since with more selectors the first one's choice is locked.
            if(wpMainEditor.Children.Count == 2)
                curentConditionPurposeType = (sender as ActionSelector).SelectedConditionPurposeType;
            if (ActionSelectionChanged != null)
                ActionSelectionChanged(this, e);
        }

        void ActionTemplateEditor_DeleteActionValue(object sender, System.Windows.Controls.CleanUpVirtualizedItemEventArgs e)
        {
            // The sender's handlers are removed before it leaves the panel.
            var index = wpMainEditor.Children.IndexOf(sender as UIElement);
            (wpMainEditor.Children[index] as ActionSelector).DeleteActionValue -= ActionTemplateEditor_DeleteActionValue;
            (wpMainEditor.Children[index] as ActionSelector).ActionSelectionChanged -= ActionTemplateEditor_ActionSelectionChanged;
            wpMainEditor.Children.RemoveAt(index);

            // If the removed selector was the last one, index now points at the trailing child, so
            // it steps back to the preceding comma; otherwise index already points at the comma
            // that followed it. Example: in [S0, ",", S1, trailing], deleting S1 at 2 leaves three
            // children, index becomes 1 and that comma is removed; deleting S0 at 0 removes the
            // comma that moved to 0.
            if (wpMainEditor.Children.Count > 1 && wpMainEditor.Children.Count == index + 1)
                index--;
            if (wpMainEditor.Children[index] is TextBlock)
                wpMainEditor.Children.RemoveAt(index);
            // Back to a single selector, so its purpose-type choice is unlocked again.
            if (wpMainEditor.Children.Count == 2)
                (wpMainEditor.Children[0] as ActionSelector).IsPurposeTypeEnable = true;

            if (wpMainEditor.Children.Count < 20)
                btnAddActionElement.Visibility = Visibility.Visible;
            else
                btnAddActionElement.Visibility = Visibility.Collapsed;

            // Re-raised after the panel is updated, with this control as sender and the original
            // arguments.
            if (DeleteActionValue != null)
                DeleteActionValue(this, e);
        }
        #endregion
        #region Events

        public event CleanUpVirtualizedItemEventHandler DeleteActionValue;

        public event SelectionChangedEventHandler ActionSelectionChanged;
        #endregion

        /// <summary>
        /// Set from the first selector when it is added, and on its selection changes while it is
        /// alone. It picks the ExpressionString prefix and is passed to selectors added by the
        /// button. Until then it holds the enum's default value.
        /// </summary>
        ConditionPurposeType curentConditionPurposeType;
    }
}
