/*
 * Exports a chosen time interval of one camera's archive to a local or network file. The
 * constructor fills the date and time pickers from static fields, so every window reopens with the
 * last validated interval and format. StartDownload checks the input on the UI thread, builds the
 * file name and can ask for a signing certificate. It then starts DownloadThread on a worker
 * thread, which opens a ReaderChannel, checks the size and the free space, and writes frames
 * through ArchiveWriter (ASF, AVI) or a raw FileStream (DAT). The worker reports progress through
 * the Dispatcher helpers, and the m_bDownloadThreadStart flag passes the stop request from the UI
 * thread to the worker.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Universal.Common;
using Universal.Common.ChannelScreens;
using UniversalClient.Properties;
using UniversalClient.VideoRenderer.ClientInstall.UserControls;
using GalvoRia.Archive.FileSigner;
using GalvoRia.Archive.GUI.TimeLine;
using GalvoRia.Archive.ReaderClient;
using GalvoRia.Realtime.RealtimeClient.Structs;
using GalvoRia.UsersManagement.UserManClient;

namespace UniversalClient.TimeLine
{
    /// <summary>
    ///  Логика взаимодействия для SaveArchiveForm.xaml
    /// </summary>
    public partial class SaveArchiveForm : Window
    {
        /// <summary>
        /// Used only in DownloadThread to look up the driver entity; the registrator found there
        /// supplies the login for ReaderChannel.
        /// </summary>
        private IDriversProvider _driversProvider;
        private ChannelInfo mChannelInfo; // информация о канале, с которого нужно скачать архив

        /// <summary>
        /// Created only for formats below DAT_FORMAT; CloseFileStream closes it and sets it back to
        /// null.
        /// </summary>
        private ExportArchive.ArchiveWriter m_writer;

        /// <summary>
        /// Opened only for DAT output, where frames are written as raw bytes.
        /// </summary>
        private FileStream outfs;
        /// <summary>
        /// Created on the worker thread and disposed in its finally block; Dispose also releases it
        /// if the field is still set.
        /// </summary>
        private ReaderChannel m_channel;

        /// <summary>
        /// Shared between threads: StartDownload sets it, StopDownload and the worker's finally
        /// block clear it, and the download loop reads it on every pass.
        /// </summary>
        private bool m_bDownloadThreadStart = false;            //Поток скачивания архива запущен
        private Thread m_hDownloadThread = null;                //Переменная потока

        String m_PathForDownload;                               //Путь к файлу сохранения
        DateTime m_dtFrom;                                      //- Время начала для загрузки
        DateTime m_dtTo;                                        //- Время окончания для загрузки
        String m_ChannelName;                                   //Имя вкладки, с которой необходимо скачать архив
        /// <summary>
        /// File name without the directory or extension; ShowDownloadFileName generates it and
        /// DownloadFileName_KeyUp replaces it with the typed text.
        /// </summary>
        String m_JustFileName;
        String m_FileName;                                      //Полное имя файла, в котором сохраняется архив

        private readonly string BUTTON_NAME_DOWNLOAD_INTERRUPT = "Прервать";
        private readonly string BUTTON_NAME_DOWNLOAD_START = "Начать загрузку";

        /// <summary>
        /// The progress bar counts in per mille, from 0 to 1000, whatever the archive size.
        /// </summary>
        readonly int PROGRESS_BAR_MAX_VALUE = 1000;

        /// <summary>
        /// Static, so these values survive between windows; MinValue means no window has set an
        /// interval yet.
        /// </summary>
        static DateTime m_startDT = DateTime.MinValue;          //Начальное DateTime
        static DateTime m_finalDT;                              //Конечное DateTime
        static int m_OutFmt = (int)Format.ASF_FORMAT;           //Формат выходного файла

        X509Certificate2 certificate;

        /// <summary>
        /// The values match the formatSelector indices, and the value is passed as uint to
        /// InitWriter; values below DAT_FORMAT go through ArchiveWriter.
        /// </summary>
        private enum Format
        {
            ASF_FORMAT = 0,
            AVI_FORMAT = 1,
            DAT_FORMAT = 2

        }

        #region Constructors

        public SaveArchiveForm()
        {
            InitializeComponent();
        }

        public SaveArchiveForm(ChannelInfo channelInfo, DateTime dt, IDriversProvider provider)
            : this()
        {
            this._driversProvider = provider;

            directoryTextBox.Text = Settings.Default.SaveArchivePath;
                                                         //Если открыто первый раз, инициализируем необходимые данные
            if (m_startDT == DateTime.MinValue)
            {
                // AddMinutes(-10) throws if dt lies within ten minutes of DateTime.MinValue; the
                // catch then takes a forward interval instead. For dt 12:00 the normal result is
                // 11:50 to 12:00.
                try
                {
                    m_startDT = dt.AddMinutes(-10);     //Выставляем интервал +/- 10 мин.
                    m_finalDT = dt;
                }
                catch
                {
                    m_startDT = dt;
                    m_finalDT = dt.AddMinutes(10);
                }
            }

            dateFrom.SelectedDate = m_startDT;
            timeFrom.Time         = m_startDT;

            dateTo.SelectedDate   = m_finalDT;
            timeTo.Time           = m_finalDT;

            // Restores the format used by the last download that got past validation.
            this.formatSelector.SelectedIndex = m_OutFmt;

            mChannelInfo  = channelInfo;
            m_ChannelName = mChannelInfo.CameraName;

            // Runs after the pickers are filled, because the default file name comes from the
            // channel name and both picker values.
            this.ShowDownloadFileName();
        }
        #endregion Constructors

        #region Dispose
        /// <summary>
        /// Releases the channel that a running download may still hold; the worker also disposes it
        /// and clears the field when it ends.
        /// </summary>
        public void Dispose()
        {
            if (m_channel != null)
                m_channel.Dispose();
        }
        #endregion Dispose

        #region Обработка кнопочек
        //Выбор директории сохранения
        private void browseBtn_Click(object sender, RoutedEventArgs e) //System.Windows.Forms
        {
            // Uses the WinForms folder dialog inside this WPF window, so the result is compared
            // with the WinForms DialogResult.
            var folderDialog = new System.Windows.Forms.FolderBrowserDialog();

            folderDialog.ShowNewFolderButton = true;    //Добавить кнопочку "Создать новую папку"
            folderDialog.SelectedPath = directoryTextBox.Text;

            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                directoryTextBox.Text = folderDialog.SelectedPath;
                directoryTextBox.ToolTip = directoryTextBox.Text;
                // Saved at once so that the next window, which reads SaveArchivePath in its
                // constructor, opens in this folder.
                Settings.Default.SaveArchivePath = directoryTextBox.Text;
                Settings.Default.Save();
            }
        }
        //Обработка кнопки "Показать в папке"
        private void ShowInDirBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The /select switch opens Explorer with the saved file highlighted; any failure
                // to start it is ignored.
                Process.Start("explorer.exe", "/select, " + m_FileName);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Проверяет наличие диретории.
        /// </summary>
        /// <param name="path">Путь к диретории.</param>
        public bool DirectoryExist(string path)
        {
            // A null or empty path counts as missing; StartDownload then calls CreateDirectory,
            // which throws, and its generic catch shows the error.
            if (path == null || path.Equals(""))
                return false;
            return new DirectoryInfo(path).Exists;
        }


        /// <summary>
        /// Clearing the flag makes the worker loop exit after the current DownloadFrame returns;
        /// the channel is also told to stop.
        /// </summary>
        private void StopDownload()
        {
            m_bDownloadThreadStart = false;

            if (m_channel != null)
                m_channel.StopDownload();
        }

        private void StartDownload()
        {
            // Adds the date part of the date picker to the time of day of the time picker.
            m_dtFrom = dateFrom.SelectedDate.Value.Date + timeFrom.Time.TimeOfDay;
            m_dtTo = dateTo.SelectedDate.Value.Date + timeTo.Time.TimeOfDay;
            m_PathForDownload = directoryTextBox.Text;

            try
            {
                if (!DirectoryExist(m_PathForDownload))
                    Directory.CreateDirectory(m_PathForDownload);

                // Case-sensitive comparison, so settings are saved only when the path text really
                // changed.
                if (String.Compare(Settings.Default.SaveArchivePath, m_PathForDownload, false) != 0)
                {
                    Settings.Default.SaveArchivePath = m_PathForDownload;
                    Settings.Default.Save();
                }
            }
            catch (NotSupportedException)
            {
                // CreateDirectory raises NotSupportedException for a badly formed path, for
                // example a colon in the wrong place.
                MessageBox.Show(this,
                                "Указанный путь содержит недопустимые символы или имеет недопустимый формат. Проверьте правильность введенного пути",
                                "", 
                                MessageBoxButton.OK, 
                                MessageBoxImage.Error, 
                                MessageBoxResult.OK);
                return;
            }
            catch
            {
                MessageBox.Show(this,
                                String.Format("Невозможно создать директорию \"{0}\", проверьте правильность введенного пути.", m_PathForDownload),
                                "", 
                                MessageBoxButton.OK, 
                                MessageBoxImage.Error, 
                                MessageBoxResult.OK);
                return;
            }

            // Equal start and end times are rejected too, so the interval is always at least one
            // tick.
            if (m_dtFrom >= m_dtTo)
            {
                MessageBox.Show(this,
                                "Задан неверный интервал для скачивания",
                                "", 
                                MessageBoxButton.OK, 
                                MessageBoxImage.Error, 
                                MessageBoxResult.OK);
                return;
            }

            // The interval is stored for the next window only after it passes validation, even if
            // a later step aborts.
            m_startDT = m_dtFrom;
            m_finalDT = m_dtTo;

            if (string.IsNullOrWhiteSpace(m_JustFileName))
            {
                MessageBox.Show(this,
                                "Не задано имя выходного файла",
                                "",
                                MessageBoxButton.OK, 
                                MessageBoxImage.Error, 
                                MessageBoxResult.OK);
                return;
            }
            m_OutFmt = formatSelector.SelectedIndex;

            string fmt = "";

            // Index 2 and any other unexpected index both fall to the DAT extension.
            switch (m_OutFmt)
            {
                case (int)SaveArchiveForm.Format.ASF_FORMAT:
                    fmt = "asf";
                    break;
                case (int)SaveArchiveForm.Format.AVI_FORMAT:
                    fmt = "avi";
                    break;
                default:
                    fmt = "dat";
                    break;
            }
            // Adds a backslash only when the path lacks one, e.g. "D:\Arch", "Cam1" and avi give
            // "D:\Arch\Cam1.avi". The last-character index needs a non-empty path; an empty path
            // has already failed CreateDirectory and returned.
            m_FileName = string.Format("{0}{3}{1}.{2}", m_PathForDownload, m_JustFileName, fmt, m_PathForDownload[m_PathForDownload.Length - 1] == '\\' ? String.Empty : "\\");

            // Answering No keeps the old file; otherwise it is recreated later by InitWriter or by
            // FileMode.Create.
            if (File.Exists(m_FileName))
            {
                if (MessageBox.Show(this,
                                    "Файл с таким именем существует. Перезаписать?",
                                    "",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Error,
                                    MessageBoxResult.OK) == MessageBoxResult.No)
                {
                    return;
                }
            }

            // The button stays disabled while the worker prepares; each worker exit path
            // re-enables it, as does the start of the frame loop.
            DownloadControlButton.IsEnabled = false;
            DownloadControlButton.Content = "Подготовка...";

            // Reset on every start; null means the finished file is not signed.
            certificate = null;
            if (MessageBox.Show(this, "Подписать файл ЭЦП", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                var dialogCryptOperator = new SelectCertificateWindowModern
                    {
                        Owner = this,
                        WindowStyle = WindowStyle.None
                    };
                if (dialogCryptOperator.ShowDialog() == true)
                {
                    certificate = dialogCryptOperator.SelectedCertificate;
                }
            }

            //Поток загрузки архива
            m_hDownloadThread = new Thread(DownloadThread);
            m_hDownloadThread.Start();
            // Once set, the next click of the same button goes to StopDownload.
            m_bDownloadThreadStart = true;
        }

        private void StartStopDownload(object sender, RoutedEventArgs e)
        {
            // The literal matches BUTTON_NAME_DOWNLOAD_INTERRUPT, so a button that shows the
            // interrupt label also counts as running.
            if (m_bDownloadThreadStart == false && DownloadControlButton.Content.ToString() != "Прервать")
            {
                StartDownload();
            }
            else
            {
                StopDownload();
            }
        }
        #endregion Обработка кнопочек

        #region Обработка Invoke()
        /// <summary>
        /// Each i* method runs on the UI thread; the matching call* method queues it with
        /// BeginInvoke, so the worker does not wait for the UI.
        /// </summary>
        private void iUpdateShowInDirBtn(bool val)
        {
            ShowInDirBtn.IsEnabled = val;
        }

        private void callUpdateShowInDirBtn(bool val)
        {
            Dispatcher.BeginInvoke(new ADCBoolDelegate(iUpdateShowInDirBtn), val);
        }

        private void iUpdateDownloadProgressBar(int val)
        {
            DownloadProgressBar.Value = val;
        }

        private void callUpdateDownloadProgressBar(int val)
        {
            Dispatcher.BeginInvoke(new ADCIntDelegate(iUpdateDownloadProgressBar), val);
        }

        private void iRenameDownloadControlButton(string val)
        {
            DownloadControlButton.Content = val;
        }

        private void callRenameDownloadControlButton(string val)
        {
            Dispatcher.BeginInvoke(new ADCStringDelegate(iRenameDownloadControlButton), val);
        }
        #endregion Обработка Invoke()

        /// <summary>
        /// Called before the output is opened and again in the finally block; both fields are set
        /// to null, so a second call finds nothing to close. Errors from CloseWriter are ignored.
        /// The button label and progress reset are queued, so this may run on the worker thread.
        /// </summary>
        private void CloseFileStream()
        {
            if (outfs != null)
            {
                outfs.Close();
                outfs.Dispose();
                outfs = null;
            }
            if (m_writer != null)
            {
                try
                {
                    m_writer.CloseWriter();
                }
                catch {}
                m_writer = null;
            }

            callRenameDownloadControlButton(BUTTON_NAME_DOWNLOAD_START);
            callUpdateDownloadProgressBar(0);
        }


        /// <summary>
        /// Проверяет доступное место на диске.
        /// </summary>
        /// <param name="path">Путь к диретории сохранения.</param>
        /// <param name="DownloadVolume">Размер закачиваемого файла.</param>
        public long FreeSpaceAfterDownload(string path, long DownloadVolume)
        {
            // Returns -1 when the directory is missing. Otherwise it takes the drive from the
            // first character of the path and subtracts the download size. For example, 20 GB free
            // and a 5 GB archive give 15 GB; a result of zero or less means the archive does not
            // fit.
            var pathdir = new DirectoryInfo(path);

            if (!pathdir.Exists)
                return -1;

            var drive = new DriveInfo(pathdir.ToString().Substring(0, 1));

            return drive.AvailableFreeSpace - DownloadVolume;
        } 

        /// <summary>
        /// Called from the worker. Each Invoke waits for the UI thread: it re-enables the button
        /// with the start label, then shows the error modally, so the worker blocks until the user
        /// closes it.
        /// </summary>
        private void SadMessage(string Message)
        {
            bool btn = false;
            Dispatcher.Invoke(() => btn = DownloadControlButton.IsEnabled);

            if (btn == false)
            {
                Dispatcher.Invoke(() => DownloadControlButton.IsEnabled = true);
                Dispatcher.Invoke(() => DownloadControlButton.Content = BUTTON_NAME_DOWNLOAD_START);
            }
            Dispatcher.Invoke(() => MessageBox.Show(this,
                                                Message,
                                                "",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Error,
                                                MessageBoxResult.OK));
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            ShowDownloadFileName();
        }

        /// <summary>
        /// The null check returns early while the dateFrom field is still unassigned.
        /// </summary>
        private void ShowDownloadFileName()
        {
            // хак
            if (dateFrom == null)
                return;

            m_dtFrom = dateFrom.SelectedDate.Value.Date + timeFrom.Time.TimeOfDay;
            m_dtTo = dateTo.SelectedDate.Value.Date + timeTo.Time.TimeOfDay;

            // Produces the pattern Name[[yyyy-MM-dd_HH-mm-ss]-[yyyy-MM-dd_HH-mm-ss]], with every
            // part after the year padded to two digits.
            m_JustFileName = String.Format("{0}[[{1}-{2:d2}-{3:d2}_{4:d2}-{5:d2}-{6:d2}]-[{7}-{8:d2}-{9:d2}_{10:d2}-{11:d2}-{12:d2}]]", m_ChannelName, m_dtFrom.Year, m_dtFrom.Month, m_dtFrom.Day, m_dtFrom.Hour, m_dtFrom.Minute, m_dtFrom.Second, m_dtTo.Year, m_dtTo.Month, m_dtTo.Day, m_dtTo.Hour, m_dtTo.Minute, m_dtTo.Second);
            DownloadFileName.Text = m_JustFileName;
            DownloadFileName.ToolTip = "Имя файла: " + m_JustFileName;
        }

        /// <summary>
        /// A typed name stays until a control's LostFocus regenerates the name and overwrites it.
        /// </summary>
        private void DownloadFileName_KeyUp(object sender, KeyEventArgs e)
        {
            m_JustFileName = DownloadFileName.Text;
            DownloadFileName.ToolTip = "Имя файла: " + m_JustFileName;
        }

        private void DownloadThread()
        {
            bool btn = false;
            bool downloaded = false;

            try
            {
                // The "as" cast yields null for a driver of another type; the "?." gives a null
                // login when no registrator matches the channel IP.
                var driver = _driversProvider.GetDriverEntity(mChannelInfo.Driver) as IDriverEntityServerType;

                m_channel = new ReaderChannel(mChannelInfo.intIP, mChannelInfo.cameraIndex, driver.Registrators.GetEntity(mChannelInfo.IP)?.Login, false);

                // The size drives both the checks below and the progress scale.
                long FileSize = m_channel.GetFileSize(m_dtFrom, m_dtTo);

                // A size of zero or less is treated as no archive for the interval.
                if (FileSize <= 0)
                {
                    SadMessage(m_ChannelName + ": архив за данный период отсутствует на сервере");
                    return;
                }
                else if (FileSize > Int32.MaxValue)
                {
                    // Above Int32.MaxValue bytes, AVI output is refused; ASF and DAT are refused
                    // only when a certificate was chosen.
                    if (m_OutFmt == (int)SaveArchiveForm.Format.AVI_FORMAT)
                    {
                        SadMessage(m_ChannelName + ": размер архива превышает 2 Гб. Задайте меньший период либо формат ASF");
                        return;
                    }
                    else
                    {
                        if (certificate != null)
                        {
                            SadMessage(m_ChannelName + ": размер архива превышает 2 Гб. Задайте меньший период либо откажитесь от цифровой подписи");
                            return;
                        }
                    }
                }

                try
                {
                    // A path starting with two backslashes is a network share, where free space is
                    // not checked, so the user decides. A path shorter than two characters makes
                    // Substring throw, and the catch below reports it.
                    if (m_PathForDownload.Substring(0, 2).Equals(@"\\"))
                    {
                        bool res = false;
                        Dispatcher.Invoke(() => {
                                                    if (MessageBox.Show(this,
                                                                        "Для сетевой папки невозможно выполнить проверку свободного пространства!\nВсе равно сохранить архив?",
                                                                        "",
                                                                        MessageBoxButton.YesNo, 
                                                                        MessageBoxImage.Question, 
                                                                        MessageBoxResult.No) == MessageBoxResult.Yes)
                                                            res = true;
                                                    });
                        // The user declined, so the button is restored without an error message.
                        if (res == false)
                        {
                            Dispatcher.Invoke(() => btn = DownloadControlButton.IsEnabled);
                            if (btn == false)
                            {
                                Dispatcher.Invoke(() => DownloadControlButton.IsEnabled = true);
                                Dispatcher.Invoke(() => DownloadControlButton.Content = BUTTON_NAME_DOWNLOAD_START);
                            }
                            return;
                        }                        
                    }
                    else if (FreeSpaceAfterDownload(m_PathForDownload, FileSize) <= 0)
                    {
                        SadMessage(m_ChannelName + ": недостаточно места на диске");
                        return;
                    }
                }
                catch
                {
                    SadMessage("Невозможно вычислить размер свободного пространства на диске. Проверьте правильность заданного пути.");
                    return;
                }

                if (!m_channel.PrepareForDownload(m_dtFrom, m_dtTo))
                {
                    SadMessage(m_ChannelName + ": ошибка при скачивании архива");
                    return;
                }

                // Delta is the number of bytes per per-mille step. For 5,000,000 bytes, Delta is
                // 5000; after 12,000 bytes the inner loop raises perMill to 2 and Delta1 to
                // 15,000. Under 1000 bytes Delta is 0, so the first frame pushes perMill past the
                // maximum at once.
                long Delta = FileSize / PROGRESS_BAR_MAX_VALUE;
                long Delta1 = Delta;

                long OK = 0;
                int perMill = 0;

                // Clears any leftover output and sets the bar to 0 before new output is opened.
                CloseFileStream();

                callRenameDownloadControlButton(BUTTON_NAME_DOWNLOAD_INTERRUPT);
                callUpdateShowInDirBtn(false);

                if (m_OutFmt < (int)SaveArchiveForm.Format.DAT_FORMAT)
                {
                    m_writer = new ExportArchive.ArchiveWriter();
                    // If the writer cannot start, the method returns without a message; the
                    // finally block still cleans up.
                    if (m_writer.InitWriter((uint)m_OutFmt, m_FileName) == false)
                    {
                        m_writer = null;

                        if (DownloadControlButton.IsEnabled == false)
                            Dispatcher.Invoke(() => DownloadControlButton.IsEnabled = true);

                        return;
                    }
                }
                else
                {
                    // FileMode.Create truncates an existing file that the user agreed to
                    // overwrite.
                    outfs = new FileStream(m_FileName, FileMode.Create);
                }

                // The button now shows the interrupt label, so it is re-enabled to let the user
                // stop.
                bool frstOK = false;
                Dispatcher.Invoke(() => frstOK = DownloadControlButton.IsEnabled);

                if (frstOK == false)
                    Dispatcher.Invoke(() => DownloadControlButton.IsEnabled = true);

                while (m_bDownloadThreadStart)
                {
                    byte[] Frame = m_channel.DownloadFrame();

                    // Checked again after the blocking read, so a stop during DownloadFrame writes
                    // nothing more.
                    if (!m_bDownloadThreadStart)
                        break;
                    // A one-byte frame marks the end of the archive; downloaded then allows
                    // signing in the finally block.
                    if (Frame.Length == 1)
                    {
                        downloaded = true;
                        callUpdateDownloadProgressBar(PROGRESS_BAR_MAX_VALUE);
                        break;
                    }

                    if (Frame != null)
                    {
                        OK += Frame.Length;
                        // Catches up on every step passed, so one large frame can move the bar
                        // several per mille; the break stops at 1000.
                        while (OK >= Delta1)
                        {
                            Delta1 += Delta;
                            perMill++;
                            if (perMill > PROGRESS_BAR_MAX_VALUE)
                                break;
                            callUpdateDownloadProgressBar(perMill);
                        }
                        if (m_OutFmt < (int)SaveArchiveForm.Format.DAT_FORMAT)
                        {
                            unsafe
                            {
                                // fixed pins the array, so the pointer given to WriteFrame stays
                                // valid during the call.
                                fixed (byte* call_err = &Frame[0])
                                {
                                    m_writer.WriteFrame(call_err, Frame.Length);
                                }
                            }
                        }                          
                        else
                            outfs.Write(Frame, 0, Frame.Length);
                    }
                }

                // Invoke blocks the worker until the message is closed, so cleanup in the finally
                // block runs after that.
                Dispatcher.Invoke(() =>
                                        MessageBox.Show(this,
                                                        "Загрузка архива успешно завершена!",
                                                        "",
                                                        MessageBoxButton.OK, 
                                                        MessageBoxImage.Information,
                                                        MessageBoxResult.OK));
            }
            catch
            {
                // Any exception from connecting, checking or writing ends here; the button is
                // re-enabled for a new attempt.
                Dispatcher.Invoke(() =>
                                        MessageBox.Show(this,
                                                        "Ошибка при скачивании архива",
                                                        "",
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Error, 
                                                        MessageBoxResult.OK));
                Dispatcher.Invoke(() => btn = DownloadControlButton.IsEnabled);
                if (btn == false)
                    Dispatcher.Invoke(() => DownloadControlButton.IsEnabled = true);
            }
            finally
            {
                // Runs on every exit path, early returns included: it closes the output, clears
                // the flag and releases the channel.
                CloseFileStream();
                m_bDownloadThreadStart = false;

                try
                {
                    if (m_channel != null)
                        m_channel.Dispose();
                    m_channel = null;
                }
                catch { }

                // Queued like the other UI updates, so the folder button comes back once the
                // output is closed.
                callUpdateShowInDirBtn(true);
                // btn is set to false only on the error path when the button was already disabled;
                // if it stays false, the archive was read to its end marker and a certificate was
                // chosen, the saved file is signed into a
                // sibling file named with ".sig" added. This runs on the UI thread because it may
                // show a message box.
                Dispatcher.Invoke(() => {   if(btn == false && downloaded && certificate != null)
                                            {
                                                try
                                                {                                                    
                                                    // Disposing the signer at the end of the using block
                                                    // releases it whether or not signing succeeds.
                                                    using (var fsig = new FileSig(m_FileName, certificate))
                                                    {
                                                        fsig.SignFileAndSaveSignatureWithoutStream( m_FileName + ".sig");
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    // A signing error is shown with the exception text;
                                                    // the downloaded file itself is kept.
                                                    MessageBox.Show(this, e.Message,
                                                                            "",
                                                                            MessageBoxButton.OK,
                                                                            MessageBoxImage.Error,
                                                                            MessageBoxResult.OK);
                                                }
                                            }});
            }
        }

        /// <summary>
        /// When the button shows a label other than the start label but no download is flagged, for
        /// example "Подготовка..." during setup, closing is cancelled until the worker restores the
        /// label.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (DownloadControlButton.Content.ToString() != ("Начать загрузку") && m_bDownloadThreadStart == false)
            {                
                MessageBox.Show(this,
                                "Дождитесь отмены операции",
                                "",
                                MessageBoxButton.OK, 
                                MessageBoxImage.Warning, 
                                MessageBoxResult.OK);
                e.Cancel = true;
                return;
            }

            // Closing during a download stops it; the window then closes while the worker finishes
            // its cleanup.
            if (m_bDownloadThreadStart)
                StopDownload();
            // A minimized window is restored before closing.
            if (this.WindowState == WindowState.Minimized)
                this.WindowState = WindowState.Normal;
        }
    }
}
