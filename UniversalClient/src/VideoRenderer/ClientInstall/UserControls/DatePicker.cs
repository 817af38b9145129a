/*
 * A WPF user control that shows a date as text and lets the user pick it from a Calendar inside a
 * popup. Its dependency properties pass their values on to the inner calendar through static
 * change callbacks. A left click on the grid opens or closes the popup and raises CalendarOpened
 * or CalendarClosed. Picking a date refreshes the text, closes the popup and raises
 * SelectedDateChanged. The file also holds Node, a title-and-selection item that reports each
 * property set through INotifyPropertyChanged.
 */
using System.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace UniversalClient.VideoRenderer.ClientInstall.UserControls
{
    /// <summary>
    /// Interaction logic for DatePicker.xaml
    /// </summary>
    public partial class DatePicker : UserControl
    {
        public DatePicker()
            :base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised from the calendar's selection handler with its original sender and arguments,
        /// after the text has been updated and the popup closed.
        /// </summary>
        public event SelectedDateChangedDelegade SelectedDateChanged;
        /// <summary>
        /// Raised after a click opens the popup, and passed the inner calendar so handlers can set
        /// it up.
        /// </summary>
        public event CalendarOpenedDelegade CalendarOpened;
        /// <summary>
        /// Raised with no arguments after a click closes the popup. Closing through IsPopupOpen, a
        /// date pick or a button release does not raise it.
        /// </summary>
        public event CalendarClosedDelegade CalendarClosed;

        #region "Dependency Properties"

        /// <summary>
        /// The display date start property <see cref="DisplayDateStartProperty"/> 
        /// of <see cref="DatePicker"/> for datepicking. Represents the first allowed datetime.
        /// </summary>
        public static readonly DependencyProperty DisplayDateStartProperty = DependencyProperty.Register("DisplayDateStart", typeof(DateTime?), typeof(DatePicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, OnDisplayDateStartChanged));

        /// <summary>
        /// The display date end property <see cref="DisplayDateEndProperty"/> 
        /// of <see cref="DatePicker"/> for datepicking. Represents the last allowed datetime.
        /// </summary>
        public static readonly DependencyProperty DisplayDateEndProperty = DependencyProperty.Register("DisplayDateEnd", typeof(DateTime?), typeof(DatePicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, OnDisplayDateEndChanged));

        /// <summary>
        /// The first day of week <see cref="FirstDayOfWeekProperty"/> 
        /// of <see cref="DatePicker"/> for datepicking. Represents the first day of the week.
        /// </summary>
        public static readonly DependencyProperty FirstDayOfWeekProperty = DependencyProperty.Register("FirstDayOfWeek", typeof(DayOfWeek), typeof(DatePicker), new FrameworkPropertyMetadata(DayOfWeek.Monday, FrameworkPropertyMetadataOptions.AffectsMeasure,OnFirstDayOfWeekChanged));

        /// <summary>
        /// Value which shows if the todays date should be highlighted.
        /// </summary>
        public static readonly DependencyProperty IsTodayHighlightedProperty = DependencyProperty.Register("IsTodayHighlighted", typeof(bool), typeof(DatePicker), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, OnIsTodayHighlightedChanged));

        /// <summary>
        /// Gets or sets the DisplayDateStart dependency property of <see cref="DatePicker"/>.
        /// </summary>
        public DateTime? DisplayDateStart
        {
            get
            {
                return (DateTime?)GetValue(DisplayDateStartProperty);
            }
            set
            {
                SetValue(DisplayDateStartProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the DisplayDateEnd dependency property of <see cref="DatePicker"/>.
        /// </summary>
        public DateTime? DisplayDateEnd
        {
            get
            {
                return (DateTime?)GetValue(DisplayDateEndProperty);
            }
            set
            {
                SetValue(DisplayDateEndProperty, value);
            }
        }

        #endregion

        #region "Public properties"

        /// <summary>
        /// Gets or sets the opened state of the calendar popup of <see cref="DatePicker"/>.
        /// </summary>
        public bool IsPopupOpen
        {
            get
            {
                return calendarPopup.IsOpen;
            }
            set
            {
                // Setting this directly opens or closes the popup without raising CalendarOpened
                // or CalendarClosed.
                calendarPopup.IsOpen = value;
            }
        }

        /// <summary>
        /// Gets or sets the date currently selected in the calendar control of <see cref="DatePicker"/>.
        /// </summary>
        public DateTime? SelectedDate
        {
            get
            {
                
                return calendar.SelectedDate;
            }
            set
            {
                // While the popup is open, a set is ignored unless NeedApply is true, so the value
                // is not written over a date the user may be picking.
                if (!calendarPopup.IsOpen || NeedApply)
                {
                    // The value is compared with default(DateTime), so DateTime.MinValue is
                    // ignored and leaves NeedApply unchanged. Null passes this check and clears
                    // the selection and the text.
                    if (value != default(DateTime))
                    {
                        calendar.SelectedDate = value;
                        // The text is taken back from the calendar rather than from the value, so
                        // it shows whatever the calendar accepted.
                        DateText.Text = calendar.SelectedDate == null ? string.Empty : calendar.SelectedDate.Value.ToShortDateString();

                        // Writing calendar.SelectedDate can trigger the selection handler below,
                        // which closes the popup. If NeedApply was set, the popup is opened again
                        // here, then the flag is cleared so it applies to one set only.
                        if (NeedApply)
                        {
                            calendarPopup.IsOpen = true;
                        }
                        NeedApply = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the value which shows if the selected date should be applied while the calendar popup is open, reopening the popup afterwards.
        /// </summary>
        public bool NeedApply { get; set; }

        /// <summary>
        /// Gets or sets the first day of week of <see cref="DatePicker"/>.
        /// </summary>
        public DayOfWeek FirstDayOfWeek
        {
            get
            {
                return (DayOfWeek)GetValue(FirstDayOfWeekProperty);
            }
            set
            {
                SetValue(FirstDayOfWeekProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether today's date is highlighted in the calendar.
        /// </summary>
        public bool IsTodayHighlighted
        {
            get
            {
                return (bool)GetValue(IsTodayHighlightedProperty);
            }
            set
            {
                SetValue(IsTodayHighlightedProperty, value);
            }
        }

        #endregion

        #region dependency property handlers

        /// <summary>
        /// Passes a new DisplayDateEnd to the inner calendar. A null value is not passed on, so
        /// clearing the property leaves the calendar's earlier end limit in place.
        /// </summary>
        private static void OnDisplayDateEndChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DatePicker ctrl = obj as DatePicker;

            if (ctrl != null)
            {
                if (e.NewValue != null)
                {
                    ctrl.calendar.DisplayDateEnd = (DateTime?)e.NewValue;
                }
            }
        }

        /// <summary>
        /// Passes a new DisplayDateStart to the inner calendar. As with the end date, a null value
        /// leaves the calendar's earlier start limit in place.
        /// </summary>
        private static void OnDisplayDateStartChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DatePicker ctrl = obj as DatePicker;

            if (ctrl != null)
            {
                if (e.NewValue != null)
                {
                    ctrl.calendar.DisplayDateStart = (DateTime?)e.NewValue;
                }
            }
        }

        /// <summary>
        /// Passes FirstDayOfWeek to the calendar. Monday is the default in the metadata, and the
        /// callback runs only when the value changes.
        /// </summary>
        private static void OnFirstDayOfWeekChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DatePicker ctrl = obj as DatePicker;

            if (ctrl != null)
            {
                if (e.NewValue != null)
                {
                    ctrl.calendar.FirstDayOfWeek = (DayOfWeek)e.NewValue;
                }
            }
        }

        /// <summary>
        /// Passes IsTodayHighlighted to the calendar. The default is true, and the callback runs
        /// only when the value changes.
        /// </summary>
        private static void OnIsTodayHighlightedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DatePicker ctrl = obj as DatePicker;

            if (ctrl != null)
            {
                if (e.NewValue != null)
                {
                    ctrl.calendar.IsTodayHighlighted = (bool)e.NewValue;
                }
            }
        }

        #endregion

        #region "calendar events redifinition"

        /// <summary>
        /// Returns the inner calendar's own collection, so dates added to or removed from it apply
        /// to the calendar directly.
        /// </summary>
        public CalendarBlackoutDatesCollection BlackoutDates
        {
            get
            {
                return calendar.BlackoutDates;
            }
        }
        #endregion

        #region "Event Handlers"

        /// <summary>
        /// Flips the popup's state first, then raises the event that matches the new state. For
        /// example, a click while the popup is closed opens it and raises CalendarOpened with the
        /// calendar.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            calendarPopup.IsOpen = !calendarPopup.IsOpen;
            if (calendarPopup.IsOpen)
            {
                if (CalendarOpened != null)
                {
                    CalendarOpened(this.calendar);
                }
            }
            else
            {
                if (CalendarClosed != null)
                {
                    CalendarClosed();
                }
            }
        }


        /// <summary>
        /// Runs when the selection changes, whether the user clicks a day or SelectedDate is set in
        /// code. A cleared selection gives empty text.
        /// </summary>
        private void calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            DateText.Text = calendar.SelectedDate == null ? string.Empty : calendar.SelectedDate.Value.ToShortDateString();
            // Closes the popup on every selection change. This is why the SelectedDate setter
            // reopens the popup when NeedApply is set.
            calendarPopup.IsOpen = false;
            if (SelectedDateChanged != null)
            {
                SelectedDateChanged(sender, e);
            }
        }

        #endregion
        #region closeButtonEvents
        /// <summary>
        /// Highlights the close button with a radial gradient from a light pink centre to dark red,
        /// and turns its two cross lines near-white.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            Color from = new Color() { A = 255, R = 255, G = 197, B = 197 };
            Color to = new Color() { A = 255, R = 158, G = 0, B = 0 };
            RadialGradientBrush rgb = new RadialGradientBrush(from, to);
            ButtonRect.Fill = rgb;
            closeLine1.Stroke = closeLine2.Stroke = Brushes.WhiteSmoke;
        }

        /// <summary>
        /// Puts back the transparent fill and gray lines, undoing Grid_MouseEnter.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            ButtonRect.Fill = Brushes.Transparent;
            closeLine1.Stroke = closeLine2.Stroke = Brushes.Gray;
        }
        #endregion
        /// <summary>
        /// Closes the popup when the left button is released, without raising CalendarClosed.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            calendarPopup.IsOpen = false;
        }
    }

    /// <summary>
    /// A bindable item with a title and a selection flag. Both setters raise PropertyChanged on
    /// every assignment, even when the value has not changed.
    /// </summary>
    public class Node : System.ComponentModel.INotifyPropertyChanged
    {
        private string _title;
        private bool _isSelected = false;

        /// <summary>
        /// Sets the title through the property, which raises PropertyChanged. No handler can be
        /// attached yet at that point, so nothing is notified.
        /// </summary>
        public Node(string title)
        {
            this.Title = title;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached. The name passed must
        /// match the property's name exactly for bindings to refresh.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
