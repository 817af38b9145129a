using System.Windows.Controls;

namespace UniversalClient.VideoRenderer.ClientInstall.UserControls
{
    /// <summary>
    /// DatePicker's events: the calendar's selection change, the calendar opened (the calendar
    /// is the sender) and closed.
    /// </summary>
    public delegate void SelectedDateChangedDelegade(object sender, SelectionChangedEventArgs e);
    public delegate void CalendarOpenedDelegade(object sender);
    public delegate void CalendarClosedDelegade();

    /// <summary>
    /// Updates of the archive download form that its worker thread hands to the dispatcher.
    /// </summary>
    public delegate void ADCBoolDelegate(bool value);
    public delegate void ADCIntDelegate(int value);
    public delegate void ADCStringDelegate(string value);
}
