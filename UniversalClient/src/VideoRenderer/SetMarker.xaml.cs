/*
 * A WPF dialog for editing an archive marker: the user picks cameras, a date, a time and a
 * comment, and the marker is saved to each server that has selected cameras. On load, it builds a
 * map from display key to ChannelInfo, collects the distinct server addresses, and preselects the
 * cameras recorded in the marker for its original server. On save, it loops over every known
 * server. A server with no selected cameras has the existing marker deleted if it is the original
 * server; any other server gets the marker written through a ReaderChannel.
 */
using Autofac;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using UniversalClient.VideoRenderer.ClientInstall.UserControls;
using GalvoRia.Archive.ReaderBase;
using GalvoRia.Archive.ReaderClient;
using GalvoRia.BaseClient;
using GalvoRia.Realtime.RealtimeClient;
using GalvoRia.Realtime.RealtimeClient.Structs;
using GalvoRia.Users.UserManClient;
using Universal.Common;
using Universal.Common.ChannelScreens;
using Universal.BaseTypes.Enums;

namespace UniversalClient.VideoRenderer
{
    /// <summary>
    /// Логика взаимодействия для SetMarker.xaml
    /// </summary>
    public partial class SetMarker
    {
        /// <summary>
        /// Edited in place: the save handler overwrites its comment, time, channels, creator and id
        /// before each server's send.
        /// </summary>
        private ArchiveMarker marker;
        /// <summary>
        /// With the default -1, no server matches, so nothing is deleted and every send uses id -1.
        /// </summary>
        private int selectedIP = -1;
        private long selectedID = -1;
        /// <summary>
        /// Used only at load time, to preselect cameras on selectedIP.
        /// </summary>
        private List<byte> selectedChannels = new List<byte>();


        public IClientContext Context { get; }

        /// <summary>
        /// Keys are "IP/name" display strings bound to the combo box, and values are ChannelInfo
        /// objects.
        /// </summary>
        Dictionary<string, object> CamersItems = new Dictionary<string, object>();
        /// <summary>
        /// Bound as the combo box's SelectedItems; the save handler reads its values as the chosen
        /// cameras.
        /// </summary>
        Dictionary<string, object> SelectedCamersItems = new Dictionary<string, object>();
        /// <summary>
        /// Distinct server addresses in first-seen order. The save loops over all of them, not only
        /// servers with selected cameras.
        /// </summary>
        List<int> ServersList = new List<int>();
        public SetMarker()
        {
            InitializeComponent();
        }
        public SetMarker(ArchiveMarker marker, IClientContext context) : this ()
        {
            this.marker = marker;
            this.Context = context;
        }

        public SetMarker(ArchiveMarker marker, int intIP, IClientContext context) : this(marker, context)
        {
            selectedID = marker.id_marker;
            selectedIP = intIP;
            selectedChannels = marker.nChannels;

        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var ch in Context.ChannelService.ChannelsScreens.GetValues().Select(c=>c.CI).ToArray().Cast<ChannelInfo>())
            {
                // Unreachable servers are labelled by the 1-based camera index.
                string cameraName = CtrlClient.Connected(ch.intIP) ? ch.CameraName : ch.cameraIndex + 1 + " Камера недоступна";
                int i = 0;
                string key = null;
                // A duplicate key makes Add throw, so the suffix grows: "Cam", then "Cam(1)", then
                // "Cam(2)".
                while (true)
                {
                    try
                    {
                        key = string.Format("{0}/{1}", ch.IP, i == 0 ? cameraName : cameraName + "(" + i + ")");
                        CamersItems.Add(key, ch);
                        break;
                    }
                    catch (ArgumentException) { i++; }
                }
                if (!ServersList.Contains(ch.intIP)) ServersList.Add(ch.intIP);
                // Uses the final suffixed key, so it matches the entry in CamersItems.
                if (ch.intIP == selectedIP && selectedChannels.Contains((byte)ch.cameraIndex))
                    SelectedCamersItems.Add(key, ch);
            }
            CamerasComboBox.ItemsSource = CamersItems;
            CamerasComboBox.SelectedItems = SelectedCamersItems;

            DateTime d = marker.MarkerDateTime;
            MarkerDate.SelectedDate = d;
            MarkerTime.Time = d;
            CommentTextBox.Text = marker.comment;
        }

        private void btnSetMarker_Click(object sender, RoutedEventArgs e)
        {
            // At least one camera must be selected before anything is sent.
            if (SelectedCamersItems.Count <= 0)
            {
                App.Show(this, "Выберите камеры", MessageBoxImage.Error);
                return;
            }

            bool markerSaved = false;
            marker.comment = CommentTextBox.Text;
            // The selected day's midnight plus the picker's time of day, so a selected day and
            // 14:30 give that day at 14:30:00.
            marker.MarkerDateTime = MarkerDate.SelectedDate.Value.Date + MarkerTime.Time.TimeOfDay;
            foreach (var intIP in ServersList)
            {
                string strIP = ClientService.Int32ToIPAddress(intIP);
                try
                {
                    List<byte> fcChannels = new List<byte>();
                    foreach (ChannelInfo channel in SelectedCamersItems.Values)
                    {
                        if (channel.intIP == intIP) fcChannels.Add((byte)(channel.cameraIndex));
                    }
                    var cred = (Context.DriversProvider.GetDriverEntity(DriverType.reg) as IDriverEntityServerType).Registrators.GetEntity(strIP);
                    if (fcChannels.Count == 0)
                    {
                        // Only the original server holds the marker under selectedID, so
                        // deselecting all of its cameras deletes the marker; other servers are
                        // skipped.
                        if (intIP == selectedIP)
                        {
                            ReaderChannel rdCl = new ReaderChannel(intIP, -1, cred.Login, false);
                            rdCl.DeleteMarker(selectedID);
                            App.Show(this,"Закладка удалена " + strIP, MessageBoxImage.Information);
                            markerSaved = true;
                        }
                        continue;
                    }
                    else
                    {
                        marker.nChannels = fcChannels;
                        string fio = string.Empty;
                        AuthentificationHelper.DefineFIO(strIP, cred.Login, cred.Password, ref fio);
                        marker.creator = fio;
                        // The original server keeps its id so its marker is updated; the other
                        // servers get -1.
                        marker.id_marker = intIP == selectedIP ? selectedID : -1;

                        ReaderChannel rdCl = new ReaderChannel(intIP, -1, cred.Login, false);
                        // On failure, continue skips the success message for this server.
                        if (!rdCl.SetMarker(marker))
                        {
                            App.Show(this, "Cлужба Reader не запущена или не поддерживает данный запрос " + strIP, MessageBoxImage.Error);
                            continue;
                        }
                    }
                }
                catch {
                    // Any exception is reported for this server only, and the loop moves on to the
                    // next one.
                    App.Show(this, "Ошибка при сохранении закладки " + strIP, MessageBoxImage.Error);
                    continue;
                }
                App.Show(this, "Закладка сохранена успешно " + strIP, MessageBoxImage.Information);
                markerSaved = true;
            }

            // True if at least one server saved or deleted the marker.
            DialogResult = markerSaved;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // A window minimized at close is restored to its normal state.
            if (this.WindowState == System.Windows.WindowState.Minimized)
                this.WindowState = System.Windows.WindowState.Normal;
        }
    }
}
