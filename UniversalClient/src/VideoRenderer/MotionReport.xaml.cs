/*
 * Implements a report window over the video archive. The user picks cameras, a report type
 * (archive events or markers) and a time range. The window then downloads matching records from
 * each server's `ReaderChannel` and shows them in a sortable list. `Window_Loaded` builds the
 * per-server camera dictionaries that both the download thread and the combo boxes use.
 * `btnLoadReport_Click` validates the input and starts `DownloadThread` on a background thread.
 * That thread marshals every list update back to the UI through `Dispatcher.Invoke`. A selected
 * row can move the owning archive timeline to the row's time. A marker row can also be edited or
 * deleted through the `ReaderChannel` cached during the download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using UniversalClient.GUI.UserControls;
using GalvoRia.Archive.ReaderClient;
using GalvoRia.Realtime.RealtimeClient;
using GalvoRia.BaseClient;
using GalvoRia.Archive.ReaderBase;
using GalvoRia.Archive.ReaderBase.Structs;
using GalvoRia.Realtime.BaseTypes;
using GalvoRia.Realtime.BaseTypes.Enums;

namespace UniversalClient.VideoRenderer
{
    /// <summary>
    /// One row of the report list. Event rows get their fields set directly. Marker rows derive all
    /// display fields from the assigned `Marker`.
    /// </summary>
    public class ArchiveEventItem
    {
        #region Конструктор
        public ArchiveEventItem()
        {
        }
        #endregion

        public DateTime EventTime { get; set; }
        public string EventMessage { get; set; }
        public string EventDescription { get; set; }
        public string EventSource { get; set; }
        /// <summary>
        /// Server address packed as an `int`, converted to text by
        /// `ClientService.Int32ToIPAddress`. It must be set before `Marker`, because the `Marker`
        /// setter reads it.
        /// </summary>
        public int serverIP { get; set; }
        ArchiveMarker marker;
        public ArchiveMarker Marker
        {
            get { return marker; }
            // Builds the source text as "ip: cam;cam;…" and then drops the last character. With
            // channels 0 and 2 named A and B, "ip: A;B;" becomes "ip: A;B". With no channels, the
            // trailing space is cut instead, giving "ip:".
            set
            {
                marker = value;
                String source = ClientService.Int32ToIPAddress(serverIP) + ": ";
                foreach (byte num in marker.nChannels)
                {
                    ChannelPropertySet cps = new ChannelPropertySet(serverIP, num);
                    source += cps.CameraName + ";";
                }
                source = source.Substring(0, source.Length - 1);
                EventSource = source;
                EventMessage = "Закладка создана " + marker.creator;
                EventTime = ReaderBase.LongToDateTime(marker.date_time);
                EventDescription = marker.comment;
            }
        }
    }

    /// <summary>
    /// Interaction logic for MotionReport.xaml
    /// </summary>
    public partial class MotionReport : Window
    {
        #region Поля
        /// <summary>
        /// The archive tab that opened this window. It supplies the client context and the timeline
        /// controls driven by `btnGoto_Click`. Its `mReport` is cleared on close.
        /// </summary>
        ArhiveTabContentUserControl m_TimeLine;

        /// <summary>
        /// `true` for an events report (first entry of `ReportTypesComboBox`), `false` for markers.
        /// It is set on the UI thread before the download thread starts and read by that thread.
        /// </summary>
        bool LoadEvents = true;
        /// <summary>
        /// Keyed by server address. The value stays `null` until the first download for that server
        /// creates the channel. Later downloads and `btnDeleteMarker_Click` reuse it.
        /// </summary>
        Dictionary<int, ReaderChannel> ReaderClients = new Dictionary<int, ReaderChannel>();
        /// <summary>
        /// Server address, then camera index, then display name. `DownloadThread` uses it to label
        /// events and to drop events from unknown channels.
        /// </summary>
        Dictionary<int, Dictionary<int, String>> CameraNames = new Dictionary<int, Dictionary<int, String>>();
        List<int> ServersList = new List<int>();
        /// <summary>
        /// Display key "IP/name" mapped to its `ChannelInfo`. The selected dictionary is handed to
        /// the combo box, and `DownloadThread` reads its values to find the chosen cameras.
        /// </summary>
        Dictionary<string, object> CamersItems = new Dictionary<string, object>();
        Dictionary<string, object> SelectedCamersItems = new Dictionary<string, object>();
        /// <summary>
        /// Event display name mapped to its tag object. `DownloadThread` casts the selected values
        /// to `EventTag`.
        /// </summary>
        Dictionary<string, object> EventTypeItems = new Dictionary<string, object>();
        Dictionary<string, object> SelectedEventTypeItems = new Dictionary<string, object>();
        DateTime m_dtFrom;
        DateTime m_dtTo;
        /// <summary>
        /// Maps column header text to the row property name passed to `SortDescription`. "Сервер"
        /// and "Камера" both sort by `EventSource`.
        /// </summary>
        Dictionary<string, string> translate = new Dictionary<string, string>();
        #endregion

        #region Конструктор
        public MotionReport()
        {
            InitializeComponent();
            InitializeDictionary();
        }

        public MotionReport(ArhiveTabContentUserControl timeLine) : this()
        {
            m_TimeLine = timeLine;
        }
        #endregion

        private void InitializeDictionary()
        {
            translate.Add("Время", "EventTime");
            translate.Add("Событие", "EventMessage");
            translate.Add("Сервер", "EventSource");
            translate.Add("Тип", "EventType");
            translate.Add("Описание", "EventDescription");
            translate.Add("Камера", "EventSource");
        }

        #region Сортировка
        private GridViewColumnHeader _lastHeaderClicked = null;
        private System.ComponentModel.ListSortDirection _lastDirection = System.ComponentModel.ListSortDirection.Ascending;

        /// <summary>
        /// Clicking the same header again flips the direction. A different header always starts
        /// ascending, and the arrow template is removed from the previously sorted column. Padding
        /// headers are ignored. The header text must be a key of `translate`, otherwise the indexer
        /// throws.
        /// </summary>
        void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                if (_lastHeaderClicked != null)
                {
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }

                System.ComponentModel.ListSortDirection direction;
                if (headerClicked != _lastHeaderClicked)
                    direction = System.ComponentModel.ListSortDirection.Ascending;
                else
                {
                    if (_lastDirection == System.ComponentModel.ListSortDirection.Ascending)
                        direction = System.ComponentModel.ListSortDirection.Descending;
                    else
                        direction = System.ComponentModel.ListSortDirection.Ascending;
                }

                String header = headerClicked.Column.Header as string;
                var sortBy = translate[header];
                Sort(sortBy, direction);

                if (direction == System.ComponentModel.ListSortDirection.Ascending)
                {
                    headerClicked.Column.HeaderTemplate =
                      EventList.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate =
                      EventList.Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;

            }
        }

        private void Sort(string sortBy, System.ComponentModel.ListSortDirection direction)
        {
            // Clearing first keeps exactly one sort key, so the new column replaces the old one
            // instead of becoming a secondary sort.
            EventList.Items.SortDescriptions.Clear();
            var sortDescription = new System.ComponentModel.SortDescription(sortBy, direction);
            EventList.Items.SortDescriptions.Add(sortDescription);
            EventList.Items.Refresh();
        }
        #endregion

        #region События окна
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both dates default to today and the end time to the current moment, so a report for
            // the day so far can be requested at once.
            BeginDate.SelectedDate = DateTime.Now;
            EndDate.SelectedDate = DateTime.Now;
            EndTime.Time = DateTime.Now;

            // The first channel seen from each server registers that server in all three
            // per-server collections. The `ReaderClients` entry starts as a `null` placeholder.
            foreach (var i in m_TimeLine.ClientContext.ChannelService.ChannelsScreens.GetValues())
            {
                var channel = i.CI as Universal.Common.ChannelScreens.ChannelInfo;
                int intIP = channel.intIP;
                if (!ServersList.Contains(intIP))
                {
                    ServersList.Add(intIP);
                    CameraNames.Add(intIP, new Dictionary<int, string>());
                    ReaderClients.Add(intIP, null);
                }
                // If the server is not connected, the name falls back to the 1-based camera number
                // plus an "unavailable" note. For example, index 3 gives "4 Камера недоступна".
                string camName = CtrlClient.Connected(intIP) ? channel.CameraName : (channel.cameraIndex + 1).ToString() + " Камера недоступна";
                CameraNames[intIP].Add(channel.cameraIndex, camName);
                int i2 = 0;
                while (true) try
                    {
                        CamersItems.Add(string.Format("{0}/{1}", channel.IP, i2 == 0 ? camName : (camName + "(" + i2 + ")")), channel);
                        break;
                    }
                    catch (ArgumentException)
                    {
                        i2++;
                    }
            }

            CamerasComboBox.ItemsSource = CamersItems;
            CamerasComboBox.SelectedItems = SelectedCamersItems;

            foreach (var i in RealTime.EventNames)
            {
                // The dictionary is inverted, so the combo box shows event names and each
                // selection carries the tag needed for the query.
                EventTypeItems.Add(i.Value, i.Key);
            }
            EventTypesComboBox.ItemsSource = EventTypeItems;
            EventTypesComboBox.SelectedItems = SelectedEventTypeItems;
        }

        private void Window_Closed(object sender,EventArgs e)
        {
            m_TimeLine.mReport = null;
            ReaderClients.Clear();
            ReaderClients = null;
            CameraNames.Clear();
            CameraNames = null;
        }
        #endregion
        #region События ReportTypesComboBox
        /// <summary>
        /// The `null` check skips the call raised while XAML is still being loaded, before the
        /// later named elements exist. Event types only matter for the events report at index 0.
        /// </summary>
        private void ReportTypesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EventTypesComboBox != null)
            {
                EventTypesPanel.Visibility = ReportTypesComboBox.SelectedIndex == 0 ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private void EventList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EventList.SelectedItem != null)
            {
                btnGoto.Visibility = Visibility.Visible;
                // Only marker rows have a `Marker`. Event rows built in `DownloadThread` leave it
                // `null`, so edit and delete are offered for markers only.
                if (((ArchiveEventItem)EventList.SelectedItem).Marker != null)
                {
                    btnEditMarker.Visibility = Visibility.Visible;
                    btnDeleteMarker.Visibility = Visibility.Visible;
                }

            }
            else
            {
                btnGoto.Visibility = Visibility.Hidden;
                return;
            }
        }
        #endregion
        #region События кнопок
        /// <summary>
        /// Each failed check shows a message and returns without downloading. An empty date is
        /// reset to today, and the user has to press the button again.
        /// </summary>
        private void btnLoadReport_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedCamersItems.Count == 0)
            {
                App.Show(this, "Выберите камеры", MessageBoxImage.Hand);
                return;
            }
            LoadEvents = ReportTypesComboBox.SelectedIndex == 0;
            if (LoadEvents && SelectedEventTypeItems.Count == 0)
            {
                App.Show(this, "Выберите тип событий", MessageBoxImage.Hand);
                return;
            }
            if (!BeginDate.SelectedDate.HasValue)
            {
                App.Show(this, "Задана неверная дата начала загрузки. Дата будет выставлена на текущий день.", MessageBoxImage.Warning);
                BeginDate.SelectedDate = DateTime.Today.Date;
                return;
            }
            if (!EndDate.SelectedDate.HasValue)
            {
                App.Show(this, "Задана неверная дата конца загрузки. Дата будет выставлена на текущий день.", MessageBoxImage.Warning);
                EndDate.SelectedDate = DateTime.Today.Date;
                return;
            }
            // The date comes from the date picker and the time of day from the time control. A
            // begin date with `BeginTime` at 08:30 gives that day at 08:30. Equal or reversed
            // bounds are rejected below.
            m_dtFrom = BeginDate.SelectedDate.Value.Date + BeginTime.Time.TimeOfDay;
            m_dtTo = EndDate.SelectedDate.Value.Date + EndTime.Time.TimeOfDay;

            if (m_dtFrom >= m_dtTo)
            {
                App.Show(this, "Задан неверный интервал для загрузки", MessageBoxImage.Hand);
                return;
            }

            StartDownload();
        }

        /// <summary>
        /// Clears previous results and hides the row buttons. It also disables the load button,
        /// which only the end of `DownloadThread` re-enables, so downloads cannot overlap. The
        /// thread is a background thread, so it does not keep the process alive after the app
        /// exits.
        /// </summary>
        private void StartDownload()
        {
            EventList.Items.Clear();
            status.Text = "0";
            btnGoto.Visibility = Visibility.Hidden;
            btnEditMarker.Visibility = Visibility.Hidden;
            btnDeleteMarker.Visibility = Visibility.Hidden;
            btnLoadReport.IsEnabled = false;
            var downloadingThread = new Thread(new ThreadStart(DownloadThread)) { IsBackground = true };
            downloadingThread.Start();
        }

        /// <summary>
        /// Runs off the UI thread and handles the servers one after another. For each server it
        /// collects the selected camera indices and creates or reuses its `ReaderChannel`. It then
        /// asks for events or markers and appends rows on the UI thread. A failure on one server
        /// shows a message and moves on to the next.
        /// </summary>
        private void DownloadThread()
        {
            foreach (var i in ServersList)
            {
                // Copied into locals that the dispatcher lambdas capture.
                int serverIP = i;
                string ip = ClientService.Int32ToIPAddress(i);
                try
                {
                    List<byte> cameras = new List<byte>();

                    foreach (Universal.Common.ChannelScreens.ChannelInfo j in SelectedCamersItems.Values)
                    {
                        if (j.intIP == i)
                        {
                            cameras.Add((byte)j.cameraIndex);
                        }
                    }
                    // Servers with no selected camera are skipped, so no reader channel is created
                    // for them.
                    if (cameras.Count == 0)
                        continue;
                    ReaderChannel readerClient = ReaderClients[i];
                    if (readerClient == null)
                    {
                        var tempReader = (m_TimeLine.ClientContext.DriversProvider.GetDriverEntity(Universal.BaseTypes.Enums.DriverType.SMOTRETCH) as Universal.Common.IDriverEntityServerType).Registrators.GetEntity(ip);
                        // If no registrar entity exists for this address, the login is `null`.
                        var login = tempReader?.Login;
                        readerClient = new ReaderChannel(i, -1, login, false);
                        ReaderClients[i] = readerClient;
                    }
                    if (LoadEvents)
                    {
                        // Selected values are stored as `object`, so they are cast one by one into
                        // the typed `EventTag` array the reader expects.
                        object[] TypesArr = SelectedEventTypeItems.Values.ToArray();
                        EventTag[] Types = new EventTag[TypesArr.Length];
                        for (int i1 = 0; i1 < TypesArr.Length; i1++)
                        {
                            Types[i1] = (EventTag)TypesArr[i1];
                        }
                        // `null` and an empty array are reported separately: `null` gets the
                        // "service not running or unsupported" message, empty gets the "no events"
                        // message. Both skip to the next server.
                        ArchiveEvent[] Events = readerClient.GetEventList(Types, cameras.ToArray(), m_dtFrom, m_dtTo);
                        if (Events == null)
                        {
                            SadMessage("Cлужба Reader не запущена или не поддерживает данный запрос " + ip);
                            continue;
                        }
                        if (Events.Length == 0)
                        {
                            SadMessage("События в архиве за данный период отсутствуют на сервере " + ip);
                            continue;
                        }
                        // `Invoke` is synchronous, so the download thread waits until these rows
                        // are in the list before querying the next server.
                        this.Dispatcher.Invoke(new ThreadStart(() =>
                        {
                            for (int i2 = 0; i2 < Events.Length; i2++)
                            {
                                ArchiveEvent ev = Events[i2];
                                // An `InvalidEvent` entry marks a truncated result. Rows before it
                                // are kept and the rest are dropped. If it is at index 500, 500
                                // events are shown and the message reports 500.
                                if (ev.State == EventTag.InvalidEvent)
                                {
                                    SadMessage("Слишком много событий в архиве за данный период на сервере " + ip + ", выведены первые " +
                                        i2 + " событий. Уменьшите период и повторите запрос");
                                    break;
                                }

                                String source = "  ";
                                // A channel number of `0xFFFF` or more has no camera, so the
                                // source stays blank. Events from channels not registered for this
                                // server are skipped entirely.
                                if (ev.ChannelNum < 0xFFFF)
                                {
                                    if (!CameraNames[serverIP].ContainsKey(ev.ChannelNum))
                                        continue;
                                    source = ip + "\\" + CameraNames[serverIP][ev.ChannelNum];
                                }
                                string eventMessage;
                                string eventDescription = String.Empty;
                                // External events carry their own name and description. Other
                                // events get their name from `RealTime` by tag and flags, with an
                                // empty description.
                                if (ev.State == EventTag.External)
                                {
                                    eventMessage = ev.Name;
                                    eventDescription = ev.Description;
                                }
                                else
                                {
                                    eventMessage = RealTime.EventNameByTag(ev.State, ev.Flags);
                                }

                                // No `Marker` is set, so these rows expose only the jump button.
                                var item = new ArchiveEventItem
                                {
                                    EventSource = source,
                                    EventMessage = eventMessage,
                                    EventTime = ReaderBase.LongToDateTime(ev.dtEvent),
                                    EventDescription = eventDescription,
                                    serverIP = serverIP
                                };
                                
                                EventList.Items.Add(item);
                            }
                            status.Text = EventList.Items.Count.ToString();
                        }), new object[] { });
                    }
                    else
                    {
                        ArchiveMarker[] Markers = readerClient.SelectMarkers(cameras.ToArray(), m_dtFrom, m_dtTo);
                        if (Markers == null)
                        {
                            SadMessage("Служба Reader не запущена или не поддерживает данный запрос " + ip);
                            continue;
                        }
                        if (Markers.Length == 0)
                        {
                            SadMessage("Закладки за данный период отсутствуют на сервере " + ip);
                            continue;
                        }
                        this.Dispatcher.Invoke(new ThreadStart(() =>
                        {
                            for (int i2 = 0; i2 < Markers.Length; i2++)
                            {
                                ArchiveMarker marker = Markers[i2];
                                ArchiveEventItem e = new ArchiveEventItem();
                                // `serverIP` is assigned first because the `Marker` setter uses it
                                // to format the address and look up camera names.
                                e.serverIP = serverIP;
                                e.Marker = marker;
                                EventList.Items.Add(e);
                            }
                            status.Text = EventList.Items.Count.ToString();
                        }), new object[] { });
                    }
                }
                catch
                {
                    SadMessage("Ошибка при скачивании отчета " + ip);
                }
            }
            // Runs after all servers are handled, including failed ones, so the load button is
            // always re-enabled.
            this.Dispatcher.Invoke(new ThreadStart(() =>
                {
                    status.Text = EventList.Items.Count.ToString();
                    btnLoadReport.IsEnabled = true;
                }), new object[] { });
        }

        private void SadMessage(string Message)
        {
            App.Show(this, Message, MessageBoxImage.Hand);
        }

        private void btnGoto_Click(object sender, RoutedEventArgs e)
        {
            ArchiveEventItem item = (ArchiveEventItem)EventList.SelectedItem;
            if (item != null)
            {
                // Playback starts 10 seconds before the event, giving context. The date and time
                // controls are set separately, then applied and played on the owning tab.
                DateTime eventTime = item.EventTime.AddSeconds(-10);
                m_TimeLine.dateTimeSelector.SelectedDate = new DateTime(eventTime.Year, eventTime.Month, eventTime.Day);
                m_TimeLine.timePicker.Time = eventTime;
                m_TimeLine.DateAndTimeApply_Click(null, null);
                m_TimeLine.PlayBtn_Click(null, null);
            }
        }

        private void btnEditMarker_Click(object sender, RoutedEventArgs e)
        {
            ArchiveEventItem item = (ArchiveEventItem)EventList.SelectedItem;
            if (item != null && item.Marker != null)
            {
                // The marker edit dialog is owned by this window. A `true` result means the marker
                // changed, so the whole report is downloaded again.
                bool? dialogueVal = (new UniversalClient.VideoRenderer.SetMarker(item.Marker, item.serverIP, m_TimeLine.ClientContext) { Owner = this }).ShowDialog();
                if (dialogueVal != null && (bool)dialogueVal)
                {
                    App.Show(this, "Список закладок изменился будет обновлен", MessageBoxImage.Information);
                    StartDownload();
                }
            }
        }

        private void btnDeleteMarker_Click(object sender, RoutedEventArgs e)
        {
            ArchiveEventItem item = (ArchiveEventItem)EventList.SelectedItem;
            if (item != null && item.Marker != null)
            {
                if (MessageBox.Show("Вы действительно хотите удалить закладку " + item.Marker.comment + "?", "",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // Uses the channel cached for the row's server. That channel exists
                        // because the row came from a download through it.
                        if (ReaderClients[item.serverIP].DeleteMarker(item.Marker.id_marker))
                        {
                            item = null;
                            try
                            {
                                // Removes the selected row locally instead of reloading; any
                                // exception from the removal is ignored.
                                EventList.Items.RemoveAt(EventList.SelectedIndex);
                            }
                            catch { }
                            btnGoto.Visibility = Visibility.Hidden;
                            btnEditMarker.Visibility = Visibility.Hidden;
                            btnDeleteMarker.Visibility = Visibility.Hidden;

                            App.Show(this, "Закладка удалена", MessageBoxImage.Information);
                        }
                        else
                        {
                            App.Show(this, "Ошибка при удалении закладки", MessageBoxImage.Hand);
                        }
                    }
                    catch
                    {
                        // Any exception from the delete call, including one from the reader, is
                        // reported as an unsupported request.
                        App.Show(this, "Служба Reader не поддерживает данный запрос", MessageBoxImage.Hand);
                    }
                }
            }
        }
        #endregion
    }
}
