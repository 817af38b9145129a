/*
 * Edits a time of day as three two-digit text fields for hour, minute and second, which the Time
 * property reads and writes together. Typed input is checked one digit at a time against each
 * field's upper bound, and copy, cut and paste are blocked, so text only arrives through that
 * check. Up and Down step the focused field with wraparound, and Left and Right move focus between
 * fields. Fields are told apart by their Name strings.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using UniversalClient.Implements;

namespace UniversalClient.VideoRenderer.ClientInstall.UserControls
{
	/// <summary>
	/// TimePicker.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class TimePicker: UserControl
	{
		public TimePicker()
		{
			InitializeComponent();
		}

		public DateTime Time
		{
			// Combines today's date with the three fields, so each field must hold digits;
			// Convert.ToInt32 throws on empty or non-numeric text.
			get => new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(HourText.Text), Convert.ToInt32(MinuteText.Text), Convert.ToInt32(SecondText.Text));
			set
			{
				// D2 pads to two digits, so 7 becomes "07".
				HourText.Text = string.Format("{0:D2}", value.Hour);
				MinuteText.Text = string.Format("{0:D2}", value.Minute);
				SecondText.Text = string.Format("{0:D2}", value.Second);
			}
		}

		private void HourText_GotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			// Selects the whole value on focus, so the next digit typed replaces it.
			try
			{
				((TextBox)sender).SelectionStart = 0;
				((TextBox)sender).SelectionLength = ((TextBox)sender).Text.Length;
			}
			catch (Exception ex)
			{
				Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace, System.Diagnostics.TraceEventType.Warning);
			}
		}

		private void SecondText_LostFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// An empty field becomes "0" and is then reformatted as "00"; a single digit such
				// as "7" becomes "07".
				if (((TextBox)sender).Text.Length == 0)
				{
					((TextBox)sender).Text = string.Format("{0:D2}", "0");
				}
				((TextBox)sender).Text = string.Format("{0:D2}", Convert.ToInt32(((TextBox)sender).Text));
				((TextBox)sender).SelectionStart = 0;
			}
			catch
			{ }
		}

		private void HourText_TextInput(object sender, TextCompositionEventArgs e)
		{
			((TextBox)sender).SelectionStart = ((TextBox)sender).Text.Length;
			// Accepts only single-character digit input, so pasted strings and letters are
			// refused.
			if(e.Text.Length != 1)
			{
				e.Handled = true;
				return;
			}
			if(e.Text[0] < '0' || e.Text[0] > '9')
			{
				e.Handled = true;
				return;
			}
			// Once a field holds two digits, the next digit clears it and returns without marking
			// the event handled, so entry starts over in that field.
			if(((TextBox)sender).Text.Length == 2)
			{
				((TextBox)sender).Text = string.Empty;
				return;
			}
			if(((TextBox)sender).Name == "HourText")
			{
				try
				{
					// Checks the value the field would hold after the digit: "2" then "5" gives
					// 25, which is over 23 and refused; "2" then "3" is accepted.
					if(Convert.ToInt32(((TextBox)sender).Text + e.Text) > 23)
					{
						e.Handled = true;
						return;
					}
				}
				catch(FormatException ex)
				{
					Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace, System.Diagnostics.TraceEventType.Warning);
				}
			}
			else if(((TextBox)sender).Name == "MinuteText" || ((TextBox)sender).Name == "SecondText")
			{
				try
				{
					if(Convert.ToInt32(((TextBox)sender).Text + e.Text) > 59)
					{
						e.Handled = true;
						return;
					}
				}
				catch(FormatException ex)
				{
					Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace, System.Diagnostics.TraceEventType.Warning);
				}
			}
		}

		private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// With no field focused, the step goes to the hour field; if it can't take focus,
			// nothing changes.
			if(!HourText.IsFocused && !MinuteText.IsFocused && !SecondText.IsFocused)
			{
				if(!HourText.Focus())
				{
					return;
				}
			}
			TextBox textBox = controlStack.Children.OfType<TextBox>().Where(x => x.IsFocused).ToArray()[0];
			if(textBox.Text.Length == 0)
			{
				textBox.Text = string.Format("{0:D2}", 0);
			}
			if(textBox.Name == "HourText")
			{
				// Increments with wraparound, so hour 23 becomes "00" and minute or second 59
				// becomes "00".
				textBox.Text = (Convert.ToInt32(textBox.Text) + 1) > 23 ? string.Format("{0:D2}", 0) : string.Format("{0:D2}", Convert.ToInt32(textBox.Text) + 1);
			}
			else
			{
				textBox.Text = (Convert.ToInt32(textBox.Text) + 1) > 59 ? string.Format("{0:D2}", 0) : string.Format("{0:D2}", Convert.ToInt32(textBox.Text) + 1);
			}
		}

		private void Grid_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
		{
			if(!HourText.IsFocused && !MinuteText.IsFocused && !SecondText.IsFocused)
			{
				if(!HourText.Focus())
				{
					return;
				}
			}
			TextBox textBox = controlStack.Children.OfType<TextBox>().Where(x => x.IsFocused).ToArray()[0];
			if(textBox.Text.Length == 0)
			{
				textBox.Text = string.Format("{0:D2}", 0);
			}
			if(textBox.Name == "HourText")
			{
				// Decrements with wraparound, so "00" becomes "23" for hours and "59" for minutes
				// and seconds.
				textBox.Text = (Convert.ToInt32(textBox.Text) - 1) < 0 ? string.Format("{0:D2}", 23) : string.Format("{0:D2}", Convert.ToInt32(textBox.Text) - 1);
			}
			else
			{
				textBox.Text = (Convert.ToInt32(textBox.Text) - 1) < 0 ? string.Format("{0:D2}", 59) : string.Format("{0:D2}", Convert.ToInt32(textBox.Text) - 1);
			}
		}

		private void HourText_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Blocking clipboard commands keeps text from skipping the per-digit range check.
			if(e.Command == ApplicationCommands.Copy ||
			   e.Command == ApplicationCommands.Cut ||
			   e.Command == ApplicationCommands.Paste)
			{
				e.Handled = true;
			}
		}

		private void HourText_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch(e.Key)
			{
				case Key.Up:
					// The key handlers pass null because the step handlers never read their
					// arguments.
					Grid_PreviewMouseLeftButtonDown(null, null);
					break;
				case Key.Down:
					Grid_PreviewMouseLeftButtonDown_1(null, null);
					break;
				case Key.Right:
					MinuteText.Focus();
					break;
			}
		}

		private void MinuteText_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch(e.Key)
			{
				case Key.Up:
					Grid_PreviewMouseLeftButtonDown(null, null);
					break;
				case Key.Down:
					Grid_PreviewMouseLeftButtonDown_1(null, null);
					break;
				case Key.Right:
					SecondText.Focus();
					break;
				case Key.Left:
					HourText.Focus();
					break;
			}
		}

		private void SecondText_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch(e.Key)
			{
				case Key.Up:
					Grid_PreviewMouseLeftButtonDown(null, null);
					break;
				case Key.Down:
					Grid_PreviewMouseLeftButtonDown_1(null, null);
					break;
				case Key.Left:
					MinuteText.Focus();
					break;
				// Right on the last field is a deliberate no-op, and Left on the hour field isn't
				// handled.
				case Key.Right:
					break;
			}
		}
	}
}
