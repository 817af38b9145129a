/*
 * Places camera video windows on a rows-by-columns grid of cells on one monitor or, when
 * auto-arrange is off, at per-camera positions that can be saved to and loaded from an XML file.
 * Each camera is keyed by its camera index, an underscore and its registrator IP. _polyscreen maps
 * each key to its window; a null value means a cell has been handed out but AddWindow has not yet
 * supplied the window. Every settings change goes through CalcParams, which recomputes cell
 * geometry and carries occupied cells over into the rebuilt grid. GetRect hands out a free cell.
 * When the grid is full, it evicts the window with the earliest StartDateTime, either closing it
 * or hiding it as a restore window under the new camera's key.
 */
using Universal.Common.Polyscreen;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using Universal.Common;
using Universal.Common.Base;
using Universal.BaseTypes.Common;

namespace UniversalClient.Implements
{
    public class Polyscreen : IPolyscreen
    {
        private int _rows;
        private int _columns;
        /// <summary>
        /// Percentages of the screen left free above and to the left of the grid; CalcSizeParams
        /// caps both at 99.
        /// </summary>
        private int _vertical;
        private int _horizontal;
        /// <summary>
        /// Passed out as the window's auto-close time; the VideoWindowParams overload of GetRect
        /// replaces it with 0 when autoClose is false.
        /// </summary>
        private int _timeLimit;
        private bool _onTop;
        private bool _aspectRatio;
        private bool _autoArrangeEnabled = true;
        /// <summary>
        /// Monitor used for full-stream windows in GetRectInfo; GetCurrentScreen turns an
        /// out-of-range number into the first screen.
        /// </summary>
        private int _screenNumberMaximized;
        /// <summary>
        /// One cell's size, set by CalcSizeParams; _windLeft and _windTop are the grid's top-left
        /// corner, not any particular cell's position.
        /// </summary>
        private double _windWidth;
        private double _windHeight;
        private double _windLeft;
        private double _windTop;
        /// <summary>
        /// Share of each cell's slot that a window fills, capped at 100.
        /// </summary>
        private double _windPercent;
        /// <summary>
        /// Grid size before the latest rebuild. CopyPolyscreenCells reads the old grid with these
        /// values, so every path that changes _rows or _columns copies the old values here first.
        /// </summary>
        private int _prevCountRows;
        private int _prevCountColumns;

        /// <summary>
        /// A key whose value is a window makes GetRectAuto and GetRectManual return false; a key
        /// whose value is null only reserves a cell.
        /// </summary>
        private readonly Dictionary<string,IVideoWindow> _polyscreen;
        /// <summary>
        /// Windows hidden rather than closed during eviction. Each is keyed by the camera that took
        /// its cell, so GetRestoreWindow must be called with the new camera's index and IP.
        /// </summary>
        private readonly Dictionary<string, IVideoWindow> _restoreWindows = new Dictionary<string, IVideoWindow>();
        /// <summary>
        /// Manual-mode geometry per camera key. It is filled by AddWindow, edited by SetWindowParam
        /// and written to or read from XML.
        /// </summary>
        private SerializableDictionary<string, Cell> _manualPolyscreen;
        /// <summary>
        /// Indexed [row, col]. A slot is left null when a rebuild runs in manual mode, and
        /// GetRectAuto rebuilds the grid when it meets a null slot.
        /// </summary>
        private Cell[,] _polyscreenCells;
        public bool AutoArrangeEnabled 
        {
            get { return _autoArrangeEnabled; }
            private set { _autoArrangeEnabled = value; }
        }

        public Polyscreen()
        {
            _prevCountRows = 4;
            _prevCountColumns = 4;

            _rows = 4;
            _columns = 4;
            _vertical = 15;
            _horizontal = 15;
            MonitorNumber = 0;
            _windPercent = 30;
            _timeLimit = 3;
            _onTop = true;
            _aspectRatio = false;
            _screenNumberMaximized = 0;
            _polyscreen = new Dictionary<string, IVideoWindow>();
            _manualPolyscreen = new SerializableDictionary<string, Cell>();
            CalcParams();
        }

        public Polyscreen(int rows, int columns, byte monitorNumber, int vertical, int horizontal, double windPercent)
        {
            // _rows and _columns are still 0 here; no grid exists yet, so CopyPolyscreenCells
            // returns null and these values are not used on the first build.
            _prevCountRows = this._rows;
            _prevCountColumns = this._columns;

            _rows = rows;
            _columns = columns;
            _vertical = vertical;
            _horizontal = horizontal;
            MonitorNumber = monitorNumber;
            _windPercent = windPercent;
            _timeLimit = 3;
            _onTop = true;
            _aspectRatio = false;
            _screenNumberMaximized = 0;
            _polyscreen = new Dictionary<string, IVideoWindow>();
            _manualPolyscreen = new SerializableDictionary<string, Cell>();
            CalcParams();
        }

        public byte MonitorNumber { get; private set; }

        public Screen GetCurrentScreen(int monitor)
        {
            try
            {
                // A monitor number that is too large falls back to the first screen through this
                // check; a negative one falls back through the caught index exception.
                return monitor >= Screen.AllScreens.Length
                    ? Screen.AllScreens[0]
                    : Screen.AllScreens[monitor];
            }
            catch
            {
                return Screen.AllScreens[0];
            }
        }

        private void CalcSizeParams()
        {
            Screen curScreen = GetCurrentScreen(this.MonitorNumber);

            var screenArea = curScreen.WorkingArea;

            if (_horizontal > 99)
            {
                _horizontal = 99;
            }
            if (_vertical > 99)
            {
                _vertical = 99;
            }
            // Integer arithmetic runs before the conversion to double: a 1920x1040 working area
            // with 15 percent margins gives 1920*85/100 = 1632 by 1040*85/100 = 884.
            double screenWidthForWindows = screenArea.Width * (100 - this._horizontal) / 100;
            double screenHeightForWindows = screenArea.Height * (100 - this._vertical) / 100;
            var aspectRatio = this._aspectRatio ? 0.6428571428571429 : 1;

            if (_windPercent > 100)
                _windPercent = 100;

            // With 4 columns, 4 rows and _windPercent 30, the example gives a cell 1632/4*0.3 =
            // 122.4 wide and 884/4*0.3 = 66.3 high.
            _windWidth = screenWidthForWindows/_columns*(_windPercent/100.0);
            _windHeight = screenHeightForWindows/_rows*(_windPercent/100.0);

            var wndWidth = _windWidth * aspectRatio;
            var wndHeight = (screenHeightForWindows/_rows) * (_windPercent / 100.0);

            // When the aspect ratio is kept, width and height are balanced through the fixed
            // factor. In the example, 122.4*0.642857 ≈ 78.7 is larger than 66.3, so the height
            // stays 66.3 and the width becomes 66.3/0.642857 ≈ 103.1. Otherwise the height shrinks
            // to the scaled width.
            if (this._aspectRatio)
            {
                if (wndHeight < wndWidth)
                {
                    _windHeight = wndHeight;
                    _windWidth = _windHeight/aspectRatio;
                }
                else
                {
                    _windHeight = wndWidth;
                }
            }
                        
            // The margin is taken from the full monitor bounds but added to the working-area
            // origin. On a 1920x1080 screen whose working area starts at 0,0, 15 percent gives top
            // 15*1080/100 = 162 and left 288.
            _windTop = screenArea.Top + _vertical*curScreen.Bounds.Height/100;
            _windLeft = screenArea.Left + _horizontal*curScreen.Bounds.Width/100;
        }

        private Cell[] CopyPolyscreenCells()
        {
            if (this._polyscreenCells == null) return null;

            // Flattens the old grid row by row using the previous column count and leaves null for
            // empty cells. An occupied cell at old row 1, column 0 of a 4-column grid lands at
            // index 4.
            var cells = new Cell[this._prevCountRows * this._prevCountColumns];
            for (var row = 0; row < this._prevCountRows; row++)
            {
                for (var col = 0; col < this._prevCountColumns; col++)
                {                    
                    if (this._polyscreenCells[row, col] != null && !this._polyscreenCells[row, col].isEmpty)
                    {
                        cells[row * this._prevCountColumns + col] =
                                    this._polyscreenCells[row, col];
                    }
                }
            }
            
            return cells;
        }

        private void ResetPolyscreen(IReadOnlyList<Cell> initCells)
        {
            // Reads the flat array back using the new column count, so cameras shift when the
            // column count changes: index 4 becomes row 1, column 1 in a 3-column grid.
            this._polyscreenCells = new Cell[this._rows, this._columns];
            var existingPolyscCells = new List<Cell>();

            for (var row = 0; row < this._rows; row++)
            {
                for (var col = 0; col < this._columns; col++)
                {                    
                    var cellIndex = row * this._columns + col;
                    if (initCells != null && cellIndex < initCells.Count && initCells[cellIndex] != null)
                    {
                        existingPolyscCells.Add(initCells[cellIndex]);

                        // In auto mode the cell is rebuilt at the new geometry, and the camera's
                        // window, if it is a WPF Window, is moved and resized to match. In manual
                        // mode the slot stays null.
                        if (this.AutoArrangeEnabled)
                        {
                            var cameraCode = initCells[cellIndex].CamId;
                            this._polyscreenCells[row, col] =
                                new Cell(cameraCode, this._windWidth, this._windHeight, this._windTop + row * this._windHeight,
                                    this._windLeft + col * this._windWidth, false);

                            lock (this._polyscreen)
                            {
                                IVideoWindow videoWindow;
                                var window = (this._polyscreen.TryGetValue(cameraCode, out videoWindow) ? videoWindow : null) as Window;
                                if (window != null)
                                {
                                    window.Width = this._windWidth;
                                    window.Height = this._windHeight;
                                    window.Top = this._windTop + row*this._windHeight;
                                    window.Left = this._windLeft + col*this._windWidth;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Free cells get an empty CamId and isEmpty set to true.
                        this._polyscreenCells[row, col] = new Cell("", this._windWidth, this._windHeight, this._windTop + row * this._windHeight,
                                                                   this._windLeft + col * this._windWidth, true);
                    }
                }
            }

            if (initCells != null)
            {
	            // Cameras whose flat index falls outside the resized grid were not placed above,
	            // and their windows are closed.
	            foreach (var initCell in initCells)
	            {
	                if (initCell!=null && !initCell.isEmpty &&  !existingPolyscCells.Contains(initCell))
	                {
	                    var cameraCode = initCell.CamId;
	                    IVideoWindow window;
	                    if (this._polyscreen.TryGetValue(cameraCode, out window))
	                    {
	                        if (window is Window)
	                        {
	                            // The close is queued on the application dispatcher, so it runs on
	                            // the UI thread after this method returns; any exception it throws
	                            // is logged and not passed on.
	                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
	                            {
	                                try
	                                {
	                                    window.Close(false);
	                                }
	                                catch (Exception ex)
	                                {
	                                    Logger.WriteEntry(ex.Message + ex.StackTrace + ex.InnerException, Level.Critical);
	                                }
	                            }));
	                        }
	                    }
	                }
	            }
            }
        }

        /// <summary>
        /// Order matters: geometry is computed first so rebuilt cells use the new sizes, and the
        /// old grid is copied before ResetPolyscreen replaces _polyscreenCells.
        /// </summary>
        private void CalcParams()
        {
            this.CalcSizeParams();
            var cells = this.CopyPolyscreenCells();
            this.ResetPolyscreen(cells);
        }
       
        private void setPolyscreen(int rows, int columns, byte monitorNumber, int vertical, int horizontal, double windPercent,
            bool autoArrangeEnabled, int timeLimit, bool onTop, bool aspectRatio, int screenNumberMaximized)
        {
            // Saving the old size before overwriting it lets CalcParams carry cameras over into
            // the resized grid.
            this._prevCountRows = this._rows;
            this._prevCountColumns = this._columns;

            _rows = rows;
            _columns = columns;
            MonitorNumber = monitorNumber;
            _vertical = vertical;
            _horizontal = horizontal;
            _windPercent = windPercent;
            AutoArrangeEnabled = autoArrangeEnabled;
            _timeLimit = timeLimit;
            _onTop = onTop;
            _aspectRatio = aspectRatio;
            _screenNumberMaximized = screenNumberMaximized;

            CalcParams();

            SetMaxCellsVisible();
        }

        public IVideoWindow GetRestoreWindow(int camIndex, string registratorIp)
        {
            // Same key format as GetCellId, so it matches keys built by GetRectAuto.
            var camAndIp = $"{camIndex}_{registratorIp}";

            lock (_restoreWindows)
            {
                if (_restoreWindows.ContainsKey(camAndIp))
                {
                    return _restoreWindows[camAndIp];
                }
            }
            return null;
        }

        public bool RemoveRestoreWindow(int camIndex, string registratorIP)
        {
            var camkeyId = camIndex + "_" + registratorIP;
            lock (_restoreWindows)
            {
                if(_restoreWindows.ContainsKey(camkeyId))
                {
                    return _restoreWindows.Remove(camkeyId);
                }
            }
            return false;
        }

        /// <summary>
        /// Hands the first cell whose CamId matches the current camera exactly (case-sensitive) to
        /// the new camera and marks it occupied; _polyscreen is left unchanged. Cells freed by
        /// CleanCell keep their CamId, so they can match too. Returns false when no cell matches.
        /// </summary>
        public bool TryTakeCell(int curCamInx, string curCamIp, int newCamInx, string newCamIp)
        {
            lock (_polyscreen)
            {
                var curCamKeyIdVal = GetCellId(curCamInx, curCamIp);
                var newCamKeyIdVal = GetCellId(newCamInx, newCamIp);

                for (var row = 0; row < this._rows; row++)
                {
                    for (var col = 0; col < this._columns; col++)
                    {
                        if (_polyscreenCells[row, col]!=null && _polyscreenCells[row, col].CamId.Equals(curCamKeyIdVal))
                        {
                            _polyscreenCells[row, col].CamId = newCamKeyIdVal;
                            _polyscreenCells[row, col].isEmpty = false;
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }

        public void SetPolyscreen(PolyscreenSettings settings)
        {
            this._prevCountRows = this._rows;
            this._prevCountColumns = this._columns;

            // The Y count sets rows and the X count sets columns. The monitor number is cast to
            // byte.
            this._rows = settings.AutoArrangeMaxNumY;
            this._columns = settings.AutoArrangeMaxNumX;
            this.MonitorNumber = (byte)settings.AutoArrangeMonitor;
            this._vertical = settings.AutoArrangeTop;
            this._horizontal = settings.AutoArrangeLeft;
            this._windPercent = settings.AutoArrangeWidth;
            this.AutoArrangeEnabled= settings.AutoArrangeEnabled;
            this._timeLimit = settings.AutoCloseTime;
            this._onTop = settings.StayOnTop;
            this._aspectRatio = settings.SaveAspectRatio;
            this._screenNumberMaximized = settings.FullScreenMonitor;

            // The grid is rebuilt with the new geometry before the cell limit is reread from
            // configuration.
            CalcParams();
            SetMaxCellsVisible();
        }

        private static readonly int DEFAULT_CELLS_VISIBLE = 32;
        private static readonly int MAX_VALUE_CELLS_VISIBLE = 1000;
        /// <summary>
        /// The cell limit is static, so all Polyscreen instances share it.
        /// </summary>
        private static int _maxCellsVisibleCount = DEFAULT_CELLS_VISIBLE;

        /// <summary>
        /// Значение берется из конфигурации и пишется в переменную _maxCellsVisibleCount
        /// </summary>
        public void SetMaxCellsVisible()
        {
            try {
                // A missing, unparsable or below-1 value gives 32, and a value above 1000 is cut
                // to 1000, so a setting of 5000 allows 1000 cells. TryParse writes straight into
                // the field and leaves 0 on failure, which the first branch replaces.
                if (String.IsNullOrEmpty(ConfigurationManager.AppSettings["MaxPolyscreenCells"]) ||
                    !Int32.TryParse(ConfigurationManager.AppSettings["MaxPolyscreenCells"], out _maxCellsVisibleCount) )
                {
                    _maxCellsVisibleCount = DEFAULT_CELLS_VISIBLE;
                }
                else if (_maxCellsVisibleCount < 1) {
                    _maxCellsVisibleCount = DEFAULT_CELLS_VISIBLE;
                }
                else if (_maxCellsVisibleCount > MAX_VALUE_CELLS_VISIBLE) {
                    _maxCellsVisibleCount = MAX_VALUE_CELLS_VISIBLE;
                }
            }
            catch(Exception ex) {
                Logger.WriteEntry(ex.Message + "\n" + ex.StackTrace, Level.Critical);
            }
        }

        public void AddWindow(IVideoWindow window)
        {
            var key = window.CameraIndex + "_" + window.RegistratorIP;
            lock (_polyscreen)
            {
                // Replaces any null reservation left by GetRect for the same camera.
                _polyscreen[key] = window;
            }

            // In manual mode, the window's current WPF geometry becomes its stored cell and
            // overwrites any position loaded for that key. The window is expected to be a WPF
            // Window here.
            if(!this.AutoArrangeEnabled)
            {
                var wnd = window as Window;
                var cell = new Cell(key, wnd.Width, wnd.Height, wnd.Top, wnd.Left, false);
                _manualPolyscreen[key] = cell;
            }
        }

        public RectInfo GetRectInfo(string ip, int cameraIndex, bool substream)
        {
            // A full stream (substream false) always gets the whole working area of the
            // full-screen monitor.
            if (!substream)
            {
                var curScreen = GetCurrentScreen(_screenNumberMaximized);
                return new RectInfo
                {
                    Left = curScreen.WorkingArea.Left,
                    Top = curScreen.WorkingArea.Top,
                    Width = curScreen.WorkingArea.Width,
                    Height = curScreen.WorkingArea.Height
                };
            }

            var id = cameraIndex + "_" + ip;
            
            Cell cell;
            if (!this.AutoArrangeEnabled && this._manualPolyscreen.TryGetValue(id,out cell))
            {
                return new RectInfo()
                {
                    Left = (int) cell.Left,
                    Top = (int) cell.Top,
                    Width = (int) cell.Width,
                    Height = (int) cell.Height
                };
            }

            // Other cases get the grid's origin and one cell's size, not the position of the
            // camera's actual cell.
            return new RectInfo()
                {
                    Left = (int) _windLeft,
                    Top = (int) _windTop,
                    Width = (int) _windWidth,
                    Height = (int) _windHeight
                };            
        }
        
        public bool GetRect(int camIndex, string registratorIp, bool autoClose, out VideoWindowParams videoParams, string camName, Universal.BaseTypes.Enums.DriverType driverType) {
            double width, height, top, left;
            bool onTop, aspectRatio;
            int timeLimit, screenNumberMaximized;
            bool result = GetRect(camIndex, registratorIp, autoClose, out width, out height, out top, out left, out timeLimit, out onTop, out aspectRatio, out screenNumberMaximized);
            // The time limit becomes 0 when autoClose is false, and the monitor reported is the
            // grid's monitor.
            videoParams = new VideoWindowParams(height, width, top, left, autoClose ? timeLimit : 0, (int)MonitorNumber, onTop, aspectRatio, screenNumberMaximized, camName, DateTime.Now, driverType);
            return result;
        }

        public bool GetRect(int camIndex, string registratorIp, bool autoClose, out double width, out double height, out double top, out double left, out int timeLimit, out bool onTop, out bool aspectRatio, out int screenNumberMaximized)
        {
            var id = GetCellId(camIndex, registratorIp);

            return this.AutoArrangeEnabled ? 
                this.GetRectAuto(id, autoClose, out width, out height, out top, out left, out timeLimit, out onTop, out aspectRatio, out screenNumberMaximized)
                : this.GetRectManual(id, out width, out height, out top, out left, out timeLimit, out onTop, out aspectRatio, out screenNumberMaximized);
        }

        public bool ContainsCam(int camIndex, string registratorIp)
        {
            var id = camIndex + "_" + registratorIp;
            // Also true for a key that holds only a reservation and no window.
            return this._polyscreen.Keys.Contains(id);
        }

        private bool GetRectAuto(string id, bool AutoClose, out double width, out double height, out double top, out double left, out int timeLimit, out bool OnTop, out bool aspectRatio, out int screenNumberMaximized)
        {
            // Outputs default to the grid's origin and cell size and keep those values when false
            // is returned.
            width = _windWidth;
            height = _windHeight;
            top = _windTop;
            left = _windLeft;
            timeLimit = _timeLimit;
            OnTop = _onTop;
            aspectRatio = _aspectRatio;
            screenNumberMaximized = _screenNumberMaximized;

            // A camera that already shows a window is refused. A camera that holds only a
            // reservation has its cell freed and is placed again.
            if (this._polyscreen.Keys.Contains(id))
            {
                if (this._polyscreen[id] != null)
                    return false;
                CleanCell(id);
            }

            var overPolyscreenCapacity = false;

            for (var row = 0; row < _rows; row++)
            {
                if (overPolyscreenCapacity) break;
                
                for (var col = 0; col < _columns; col++)
                {
                    // Cells are numbered from 1 in row-major order, and the scan stops past
                    // _maxCellsVisibleCount. With 4 columns and a limit of 10, cell number 11 (row
                    // 2, column 2) ends the search, so eviction follows even if later cells are
                    // free.
                    if ((row * _columns + col + 1) > _maxCellsVisibleCount)
                    {
                        overPolyscreenCapacity = true;
                        break;
                    }

                    // A null slot, left by a manual-mode rebuild, triggers a fresh rebuild at the
                    // current size.
                    if (_polyscreenCells[row, col] == null)
                    {
                        this._prevCountRows = this._rows;
                        this._prevCountColumns = this._columns;
                        this.CalcParams();
                    }

                    // The first free cell in scan order is taken; the camera is reserved with a
                    // null window until AddWindow supplies one.
                    if (_polyscreenCells[row, col].isEmpty)
                    {
                        width = this._polyscreenCells[row, col].Width;
                        height = this._polyscreenCells[row, col].Height;
                        top = this._polyscreenCells[row, col].Top;
                        left = this._polyscreenCells[row, col].Left;

                        this._polyscreenCells[row, col].isEmpty = false;
                        this._polyscreenCells[row, col].CamId = id;
                        lock (_polyscreen)
                        {
                            this._polyscreen.Add(id, null);
                        }

                        return true;                        
                    }
                }                
            }

            // The grid is full: the window with the earliest StartDateTime gives up its place, and
            // its WPF geometry is returned.
            lock (this._polyscreen)
            {
                // First throws when no entry holds a window.
                var oldest = this._polyscreen.Where(z => z.Value != null).OrderBy(z => z.Value.StartDateTime).First();

                var oldWind = oldest.Value;
                width = (oldWind as Window).Width;
                height = (oldWind as Window).Height;
                top = (oldWind as Window).Top;
                left = (oldWind as Window).Left;

                var camKeyId = oldest.Value.CameraIndex + "_" + oldest.Value.RegistratorIP;

                var finded = false;
                // Every cell carrying the evicted key, within the first row where it appears, is
                // reassigned to the new camera.
                for (var row = 0; row < _rows; row++)
                {
                    for (var col = 0; col < _columns; col++)
                    {
                        if (this._polyscreenCells[row, col].CamId.Equals(camKeyId))
                        {
                            this._polyscreenCells[row, col].isEmpty = false;
                            this._polyscreenCells[row, col].CamId = id;
                            finded = true;
                        }
                    }
                    if (finded) break;
                }

                this._polyscreen.Remove(camKeyId);

                // With auto-close, an alarm window is closed, and any restore window saved under
                // its key moves to the new key. Any other window is stopped, hidden and saved as
                // the restore window for the new camera. Without auto-close, the evicted window is
                // closed and its restore entry is dropped.
                if (AutoClose)
                {
                    if (oldWind.IsAlarm)
                    {
                        if (this._restoreWindows.ContainsKey(camKeyId))
                        {
                            SetRestoreWndwValue(id, _restoreWindows[camKeyId]);
                            this._restoreWindows.Remove(camKeyId);
                        }
                        oldWind.Close();
                    }
                    else
                    {
                        this.SetRestoreWndwValue(id, oldWind);
                        oldWind.StopVideo();
                        oldWind.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    if (this._restoreWindows.ContainsKey(camKeyId))
                    {
                        lock (this._restoreWindows)
                        {
                            this._restoreWindows.Remove(camKeyId);
                        }
                    }
                    oldWind.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Holds one restore window per key; a later window replaces the earlier one.
        /// </summary>
        private void SetRestoreWndwValue(string camKeyId, IVideoWindow wndw) 
        { 
            if (!this._restoreWindows.ContainsKey(camKeyId))
            {
                lock (this._restoreWindows)
                {
                    this._restoreWindows.Add(camKeyId, wndw);
                }
            }
            else
            {
                this._restoreWindows[camKeyId] = wndw;
            }
        }

        /// <summary>
        /// Returns stored positions for known manual cameras. Unknown cameras fall back to the grid
        /// with autoClose false, so an overflow there closes the oldest window instead of hiding
        /// it.
        /// </summary>
        private bool GetRectManual(string camAndIp, out double width, out double height, out double top, out double left, out int timeLimit, out bool onTop, out bool aspectRatio, out int screenNumberMaximized)
        {
            timeLimit = _timeLimit;
            onTop = _onTop;
            aspectRatio = _aspectRatio;
            screenNumberMaximized = _screenNumberMaximized;

            if (this._manualPolyscreen.ContainsKey(camAndIp))
            {
                width = this._manualPolyscreen[camAndIp].Width;
                height = this._manualPolyscreen[camAndIp].Height;
                top = this._manualPolyscreen[camAndIp].Top;
                left = this._manualPolyscreen[camAndIp].Left;
            }
            else
            {
                return GetRectAuto(camAndIp, false, out width, out height, out top, out left, out timeLimit, out onTop, out aspectRatio, out screenNumberMaximized);
            }

            // Same reservation rule as GetRectAuto: a live window gives false, and a bare
            // reservation is cleared and taken again.
            if (this._polyscreen.Keys.Contains(camAndIp))
            {
                if (this._polyscreen[camAndIp] != null)
                    return false;
                CleanCell(camAndIp);
            }

            lock (this._polyscreen)
            {
                this._polyscreen.Add(camAndIp, null);
            }

            return true;
        }

        public void CleanCell(int CamIndex, string RegistratorIP)
        {
            this.CleanCell(CamIndex +"_"+ RegistratorIP);
        }

        /// <summary>
        /// Frees every cell whose CamId matches, ignoring case, and drops the key from _polyscreen.
        /// The CamId text stays on the cell, only isEmpty changes.
        /// </summary>
        private void CleanCell(string camAndIp)
        {
            lock (this._polyscreen)
            {
                if (this._polyscreen.ContainsKey(camAndIp))
                {
                    this._polyscreen.Remove(camAndIp);
                }
                
                for (var row = 0; row < this._rows; row++)
                {
                    for (var col = 0; col < this._columns; col++)
                    {
                        if (this._polyscreenCells[row, col] != null && string.Compare(camAndIp, this._polyscreenCells[row, col].CamId, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            this._polyscreenCells[row, col].isEmpty = true;
                        }
                    }
                }
            }
        }

        public void SetWindowParam(int camIndex, string camIp, double width, double height, double top, double left)
        {
            var id = GetCellId(camIndex, camIp);

            // Acts only in manual mode and only for a camera with a stored cell; otherwise the
            // call does nothing.
            if (this.AutoArrangeEnabled || !this._manualPolyscreen.ContainsKey(id))
                return;
            
            this._manualPolyscreen[id].Width = width;
            this._manualPolyscreen[id].Height = height;
            this._manualPolyscreen[id].Top = top;
            this._manualPolyscreen[id].Left = left;
        }

        public void SaveWindowParams()
        {
            // Auto mode writes nothing.
            if(!this.AutoArrangeEnabled)
            {
                SaveSettings(this._manualPolyscreen, CommonConst.ManualPolyscreenFPath);                  
            }            
        }

        public void LoadWindowParams()
        {
            try
            {
                string manualPolyscreenPath;
                // The main file is preferred, then the restore copy. With neither file present,
                // the current manual positions stay.
                if (File.Exists(CommonConst.ManualPolyscreenFPath)) {
                    manualPolyscreenPath = CommonConst.ManualPolyscreenFPath;
                }
                else if (File.Exists(CommonConst.ManualPolyscreenRestorePath)) {
                    manualPolyscreenPath = CommonConst.ManualPolyscreenRestorePath;
                }
                else
                {
                    return;
                }

                this._manualPolyscreen =
                    LoadSettings(typeof(SerializableDictionary<string, Cell>),
                    manualPolyscreenPath) as SerializableDictionary<string, Cell>;

                // LoadSettings returns null when the file fails to deserialize; the positions then
                // start empty and auto-arrange is switched off. A successful load leaves the mode
                // unchanged.
                if (this._manualPolyscreen != null) return;
                {
                    this._manualPolyscreen = new SerializableDictionary<string, Cell>();
                    this.AutoArrangeEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + ex.StackTrace + ex.InnerException, Level.Critical);
            }
        }

        /// <summary>
        /// Returns true only when serialization finishes. Serialization errors are logged, while
        /// errors creating the directory or opening the file reach the caller.
        /// </summary>
        private static bool SaveSettings(object obj, string filename)
        {
            var ret = false;
            
            var directory = Path.GetDirectoryName(filename);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            using (var stream = new StreamWriter(filename, false, Encoding.UTF8))
            {
                try
                {
                    var ns = new System.Xml.Serialization.XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace stops XmlSerializer from
                    // adding the xsi and xsd namespace declarations to the root element.
                    ns.Add("", "");
                    var ser = new System.Xml.Serialization.XmlSerializer(obj.GetType());
                    ser.Serialize(stream, obj, ns);
                    ret = true;
                }
                catch (Exception ex)
                {
                    Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, Level.Critical);
                }
                finally
                {
                    stream.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns null when deserialization fails and logs the error; a missing file throws from
        /// the StreamReader constructor instead.
        /// </summary>
        private static object LoadSettings(Type type, string filename)
        {
            object ret = null;
            using (var stream = new StreamReader(filename, Encoding.UTF8))
            {                
                try
                {
                    var ser = new System.Xml.Serialization.XmlSerializer(type);
                    ret = ser.Deserialize(stream);
                }
                catch (Exception ex)
                {
                    Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, Level.Critical);
                }
                finally
                {
                    stream.Close();
                }
            }
            return ret;
        }

        internal static bool ScreenExist(int x, int y)
        {
            // Edges count on both sides: on a 1920-wide screen at left 0, x values of 0 and 1920
            // both lie on it.
            return Screen.AllScreens.Any(screen => screen.Bounds.Left <= x && screen.Bounds.Left + screen.Bounds.Width >= x && screen.Bounds.Top <= y && screen.Bounds.Top + screen.Bounds.Height >= y);
        }

        public static string GetCellId(int cameraInx, string ip)
        {
            // Gives keys such as 3_ followed by the IP, the same format the string concatenations
            // elsewhere in this class build, so lookups match.
            return string.Concat(cameraInx, "_", ip);
        }
    }
}
