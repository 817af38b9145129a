/*
 * Shows one archive day as a zoomable, scrollable timeline with a whole-day overview strip, a
 * current-time marker and a hover marker, and reports clicked times to subscribers. A background
 * thread wakes on an AutoResetEvent or after a one-second timeout, pulls four record arrays for
 * ArchiveDate through the GetTimeLine event, and repaints the shared RenderControl on the UI
 * thread when the data, zoom level, Single mode or scroll range has changed. UI handlers (zoom
 * slider, wheel, calendar, resize, scrolling) mostly update shared fields and signal that event.
 * The scroller and the overview rectangle are kept in step by mapping their offsets through a
 * 0–100 percentage. Marker positions are held as a percent of the day, which the Time property
 * converts to and from a clock time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using GalvoRia.Archive.BaseTypes;
using GalvoRia.Archive.BaseTypes.Structs;
namespace GalvoRia.Archive.GUI.TimeLine
{
    /// <summary>
    /// Логика взаимодействия для GalvoRiaTimeLine.xaml
    /// </summary>
    public partial class GalvoRiaTimeLine : UserControl
    {

        private Thread updateTimelineThread;
        /// <summary>
        /// Wakes the worker loop early; any handler that needs a repaint or a reload sets it,
        /// otherwise the loop still polls once a second.
        /// </summary>
        private AutoResetEvent updateTimelineEvent = new AutoResetEvent(false);
        /// <summary>
        /// Day requested from GetTimeLine, always kept at midnight by subtracting TimeOfDay
        /// wherever it is assigned.
        /// </summary>
        private DateTime ArchiveDate;
        /// <summary>
        /// Base width last passed to SetTimeLinesWidth; each timeline is this width times its
        /// Scope, and a change of it triggers a delayed repaint.
        /// </summary>
        private double currentBaseWidth = 0.0;
        /// <summary>
        /// Loop condition of the worker thread; cleared on dispatcher shutdown.
        /// </summary>
        private bool updateTimelineRun = false;
        /// <summary>
        /// Single mode requested through the Single property; the worker compares it with its own
        /// copy to detect a change.
        /// </summary>
        private bool mSingle = false;
        /// <summary>
        /// Day records written by GetTimeLine on the worker thread and passed by ref to
        /// BuildTimeline; null results are replaced with empty arrays before rendering.
        /// </summary>
        private TimelineRecord[] SpanByDay = null;
        private TimelineRecord[] EventLogByDay = null;
        private TimelineRecord[] allSpanByDay = null;
        private TimelineRecord[] allEventLogByDay = null;
        public event GetTimeLineDelegate GetTimeLine = null;
        /// <summary>
        /// DateTime ticks (100 ns units) of the last mouse entry, used by the hint timer and by
        /// mouse leave to measure elapsed time.
        /// </summary>
        private long ticks;
        private RenderControl render;
        /// <summary>
        /// Scroller offset last read on the UI thread; minScrollerOffset and maxScrollerOffset
        /// bound the range the current render covers, and scrolling outside it forces a repaint.
        /// </summary>
        private double scrollerOffset;
        private double minScrollerOffset;
        private double maxScrollerOffset;
        /// <summary>
        /// Set by resize, zoom, scroll-out-of-range or a failed repaint; makes the next worker pass
        /// render even when the data is unchanged.
        /// </summary>
        private bool repaintTimeline = false;
        private DispatcherTimer resizeTimer = new DispatcherTimer();
        private DispatcherTimer timerForHint = new DispatcherTimer();
        private DispatcherTimer timerForScrollChange = new DispatcherTimer();
        /// <summary>
        /// Set after each scroll sync so the resulting overview margin change is not turned back
        /// into another scroll.
        /// </summary>
        private bool scrollChanded = false;
        /// <summary>
        /// Tells the next static marker placement to use ActualWidth, because Width may not yet
        /// reflect a resize in progress.
        /// </summary>
        private bool isResize = false;

        private HintCurrent currentPosition = new HintCurrent();
        private HintTemp tempPosition = new HintTemp();

        private TimeLine24h timeline24h = new TimeLine24h(Brushes.White);
        private TimeLine12h timeline12h = new TimeLine12h(Brushes.White);
        private TimeLine6h timeline6h = new TimeLine6h(Brushes.White);
        private TimeLine3h timeline3h = new TimeLine3h(Brushes.White);
        private TimeLine1h timeline1h = new TimeLine1h(Brushes.White);
        private TimeLine30m timeline30m = new TimeLine30m(Brushes.White);
        private TimeLine10m timeline10m = new TimeLine10m(Brushes.White);
        private TimeLine5m timeline5m = new TimeLine5m(Brushes.White);
        private TimeLine2m timeline2m = new TimeLine2m(Brushes.White);

        /// <summary>
        /// Ordered from coarsest (24 h) to finest (2 min); the index is the scale chosen by
        /// SetScale and the zoom slider.
        /// </summary>
        private List<IGalvoRiaTimeLine> CurrentTimeLines = new List<IGalvoRiaTimeLine>();
        private IGalvoRiaTimeLine CurrentTimeLine;


        /// <summary>
        /// Builds the nine scale controls, places the markers, selects the 24 h scale and today's
        /// date, then starts the background render thread and configures the debounce timers.
        /// </summary>
        public GalvoRiaTimeLine()
        {
            InitializeComponent();
            // Lets the worker loop end and release the renderer when the application shuts down.
            Dispatcher.ShutdownStarted += new EventHandler(Dispatcher_ShutdownStarted);

            currentPosition.OnPercentValueChanged += new PercentValueChangedDelegate(currentPosition_OnPercentValueChanged);
            tempPosition.MouseEnter += new MouseEventHandler(tempPosition_MouseEnter);

            scrollerGrid.MouseEnter += new MouseEventHandler(scrollerGrid_MouseEnter);
            // Mouse move reuses the enter handler so the hover marker follows the cursor.
            scrollerGrid.MouseMove += new MouseEventHandler(scrollerGrid_MouseEnter);
            scrollerGrid.MouseLeftButtonDown += new MouseButtonEventHandler(scrollerGrid_MouseLeftButtonDown);

            CurrentTimeLines.Add(timeline24h);
            CurrentTimeLines.Add(timeline12h);
            CurrentTimeLines.Add(timeline6h);
            CurrentTimeLines.Add(timeline3h);
            CurrentTimeLines.Add(timeline1h);
            CurrentTimeLines.Add(timeline30m);
            CurrentTimeLines.Add(timeline10m);
            CurrentTimeLines.Add(timeline5m);
            CurrentTimeLines.Add(timeline2m);

            // Initial width before the real size is known; GetTimeLine has no subscribers yet, so
            // this does not start the resize timer.
            SetTimeLinesWidth(800);


            currentPosition.VerticalAlignment = VerticalAlignment.Top;
            currentPosition.HorizontalAlignment = HorizontalAlignment.Left;
            tempPosition.VerticalAlignment = VerticalAlignment.Top;
            tempPosition.HorizontalAlignment = HorizontalAlignment.Left;



            SetScale(0);
            SetCurrentTimeLine();

            this.calendarForArchive.SelectedDate = DateTime.Now;
            this.ArchiveDate = DateTime.Now;
            // Strip the time of day so ArchiveDate is midnight of today.
            this.ArchiveDate -= this.ArchiveDate.TimeOfDay;

            updateTimelineRun = true;

            // Background thread, so it does not keep the process alive; it touches UI objects only
            // through Dispatcher.Invoke.
            this.updateTimelineThread = new Thread(UpdateTimeline);
            this.updateTimelineThread.SetApartmentState(ApartmentState.STA);
            this.updateTimelineThread.IsBackground = true;
            this.updateTimelineThread.Start();

           
            currentPosition.PercentValue = 0;
            tempPosition.PercentValue = 0;

            timerForHint.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timerForHint.Tick += new EventHandler(timerForHint_Tick);

            timerForScrollChange.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timerForScrollChange.Tick += new EventHandler(timerForScrollChange_Tick);

            // A 300 ms debounce: repeated resizes or zoom steps restart it, and only the last one
            // signals a repaint.
            resizeTimer.Interval = TimeSpan.FromMilliseconds(300);
            resizeTimer.Tick += new EventHandler(resizeTimer_Tick);

        }
        /// <summary>
        /// Sets each timeline's width to baseWidth times its Scope (for example 800 × a Scope of 4
        /// gives 3200 px) and schedules a repaint only when the base width really changed and a
        /// data source is attached.
        /// </summary>
        private void SetTimeLinesWidth(double baseWidth)
        {
            double cw = currentBaseWidth;

            for (int i = 0; i < CurrentTimeLines.Count; i++)
                (CurrentTimeLines[i] as UserControl).Width = baseWidth * CurrentTimeLines[i].Scope;

            currentBaseWidth = baseWidth;

            if (cw != currentBaseWidth && GetTimeLine != null)
            {
                resizeTimer.Stop();
                resizeTimer.Start();
            }
        }
        /// <summary>
        /// Runs once, 100 ms after ScrollToCurrentPosition, so the overview and render range are
        /// synced after the scroll has had time to apply.
        /// </summary>
        private void timerForScrollChange_Tick(object sender, EventArgs e)
        {
            scroller_ScrollChanged(null, null);
            timerForScrollChange.Stop();
        }
        /// <summary>
        /// Brings the current marker into view when it leaves the scroller, then places the
        /// overview marker: 25 % on an 800 px overview gives a left margin of 199.5, the 0.5
        /// centring a one-pixel line.
        /// </summary>
        void currentPosition_OnPercentValueChanged(double Percent)
        {
            bool Backward;
            if (!IsUserVisible(currentPosition, scroller, out Backward))
                ScrollToCurrentPosition(Backward);

            staticCurrentPosition.Margin = new Thickness(Percent * (isResize ? staticTimeLine.ActualWidth : staticTimeLine.Width) / 100 - 0.5, 0, 0, 0);
            // Only the placement right after a resize uses ActualWidth.
            isResize = false;
        }
        /// <summary>
        /// Returns true only when the element is visible and both corners lie inside the container.
        /// Backward comes back true only when the bottom-right corner is inside but the top-left is
        /// not, which makes the caller centre the marker instead of leaving a 20 px lead.
        /// </summary>
        private bool IsUserVisible(FrameworkElement element, FrameworkElement container, out bool Backward)
        {
            Backward = false;
            if (!element.IsVisible)
                return false;

            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            if (!rect.Contains(bounds.BottomRight))
                return false;
            Backward = true;
            if (!rect.Contains(bounds.TopLeft))
                return false;
            return true;
        }
        /// <summary>
        /// Once more than 1,000,000 ticks (100 ms) have passed since the last mouse entry, moves
        /// the hover marker back onto the current marker and stops itself.
        /// </summary>
        private void timerForHint_Tick(object sender, EventArgs e)
        {
            if (DateTime.Now.Ticks - ticks > 1000000)
            {
                tempPosition.Margin = currentPosition.Margin;
                tempPosition.PercentValue = currentPosition.Margin.Left * 100 / (scrollerGrid.ActualWidth);

                 timerForHint.Stop();
            }
        }
        /// <summary>
        /// Sets the hover percent from the cursor and restarts the 100 ms hint timer, measured from
        /// the stored tick count.
        /// </summary>
        private void parentGrid_MouseEnter(object sender, MouseEventArgs e)
        {
                tempPosition.PercentValue = e.GetPosition((Grid)sender).X * 100 / ((Grid)sender).ActualWidth;
                ticks = DateTime.Now.Ticks;
                timerForHint.Stop();
                timerForHint.Start();
        }
        private void parentGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            // 100,000 ticks is 10 ms; a leave sooner than that after entering keeps the hover
            // marker where it is.
            if (DateTime.Now.Ticks - ticks > 100000)
            {
                tempPosition.Margin = currentPosition.Margin;
                tempPosition.PercentValue = currentPosition.PercentValue;
                timerForHint.Stop();
            }
        }
        /// <summary>
        /// Moves the current marker to the clicked percent of the grid width and reports the
        /// resulting Time. In WPF a double click first arrives with ClickCount 1, so
        /// OnUserTimeChange fires before OnUserTimeChangeAndPlay.
        /// </summary>
        private void scrollerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            currentPosition.PercentValue = e.GetPosition((Grid)sender).X * 100 / ((Grid)sender).ActualWidth;
            if (e.ClickCount > 1)
            {
                if(OnUserTimeChangeAndPlay!=null)
                    OnUserTimeChangeAndPlay.Invoke(Time);
            }
            else
            {
                if (OnUserTimeChange != null)
                    OnUserTimeChange.Invoke(Time);
            }
        }
        void tempPosition_MouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = false;
        }
        /// <summary>
        /// Also handles MouseMove: places the hover marker at the cursor in pixels and sets its
        /// percent from the same x over the grid width.
        /// </summary>
        void scrollerGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            tempPosition.Margin = new Thickness(e.GetPosition((Grid)sender).X, 0, 0, 0);
            tempPosition.PercentValue = e.GetPosition((Grid)sender).X * 100 / ((Grid)sender).ActualWidth;
        }
        #region UpdateTimeline
       
        /// <summary>
        /// Renders one frame for the worker thread. It normalises null arrays to empty ones, reads
        /// the scroller offset on the UI thread, lets BuildTimeline fill renderWidth, renderOffset
        /// and scrollerOffset, then repaints on the UI thread. Returns the Repaint result; false
        /// makes the worker retry on its next pass.
        /// </summary>
        private bool updateTimelineBitmapTimer_Tick(IGalvoRiaTimeLine prevTimeLine, IGalvoRiaTimeLine newTimeLine, bool single)
        {
            if (allSpanByDay == null)
                allSpanByDay = new TimelineRecord[0];

            if (allEventLogByDay == null)
                allEventLogByDay = new TimelineRecord[0];

            if (SpanByDay == null)
                SpanByDay = new TimelineRecord[0];

            if (EventLogByDay == null)
                EventLogByDay = new TimelineRecord[0];

            bool RenderResult=false;

            double renderWidth = 0;
            // The previous render offset is reused only while the scale is unchanged; a new scale
            // starts from zero.
            double renderOffset = prevTimeLine == newTimeLine ? render.Offset : 0;

            Dispatcher.Invoke(new Action(delegate()
            {
                scrollerOffset = scroller.HorizontalOffset;
            }), null);

            avc_play.BuildTimeline(render.WindowInx, single, newTimeLine.Scope, PercentValue, currentBaseWidth, ref scrollerOffset, ref renderWidth, ref renderOffset,
                                        allSpanByDay.Count(), ref allSpanByDay, allEventLogByDay.Count(), ref allEventLogByDay, SpanByDay.Count(), ref SpanByDay, EventLogByDay.Count(), ref EventLogByDay);
                    
            // The render covers scroller offsets from renderOffset up to renderOffset +
            // renderWidth − currentBaseWidth; for 1600, 2400 and 800 that is 1600 to 3200, and
            // scrolling outside it triggers a repaint.
            minScrollerOffset = renderOffset;
            maxScrollerOffset = renderOffset + renderWidth - currentBaseWidth;

            Dispatcher.Invoke(new Action(delegate()
            {
                RenderResult=render.Repaint(renderWidth, renderOffset);
                // On a scale change the render host moves to the new timeline, the scroller
                // content is rebuilt and resized, the old offset is restored and the overview
                // rectangle is resized to the overview width divided by Scope.
                if (prevTimeLine != newTimeLine)
                {
                    prevTimeLine.Items.Remove(render.parent);
                    newTimeLine.Items.Add(render.parent);

                    SetCurrentTimeLine();

                    UserControl_SizeChanged(null, null);

                    scroller.ScrollToHorizontalOffset(scrollerOffset);

                    visibleTimeLineArea.Width = (staticTimeLine.ActualWidth) / CurrentTimeLine.Scope;

                    // Layout is updated first so ScrollableWidth reflects the new timeline before
                    // the percentage is computed.
                    scroller.UpdateLayout();
                    double per = scroller.ScrollableWidth == 0 ? 0 : scrollerOffset * 100 / scroller.ScrollableWidth;
                    visibleTimeLineArea.Margin = new Thickness(per * (staticTimeLine.ActualWidth - visibleTimeLineArea.Width) / 100, 0, 0, 0);

                    // Reassigning pushes the percent to both markers again so they are positioned
                    // on the new timeline.
                    PercentValue = PercentValue;
                }
            }), null);

            return RenderResult;
        }
        /// <summary>
        /// Debounced end of a resize or zoom: forces a repaint and wakes the worker.
        /// </summary>
        private void resizeTimer_Tick(object sender, EventArgs e)
        {
            repaintTimeline = true;
            updateTimelineEvent.Set();
            resizeTimer.Stop();
        }
        /// <summary>
        /// Compares arrays element by element on State and Time only; the same reference, or two
        /// nulls, count as equal, and one null against one array does not.
        /// </summary>
        private bool TheSame(TimelineRecord[] a1, TimelineRecord[] a2)
        {
            if (a1 == a2)
                return true;

            if (a1 == null)
                return a2 == null;

            if (a2 == null)
                return false;

            if (a1.Length != a2.Length)
                return false;

            for (int i = 0; i < a1.Length; i++)
            {
                if (a1[i].State != a2[i].State || a1[i].Time != a2[i].Time)
                    return false;
            }

            return true;
        }


        public event OnUserPercentChangeDelegate OnUserTimeChange;
        public event OnUserPercentChangeDelegate OnUserTimeChangeAndPlay;

        /// <summary>
        /// Maps the overview rectangle's left margin back to a scroller offset, for example a
        /// margin of 350 with 700 px of free track gives 50 % of ScrollableWidth. A change that
        /// follows a scroll sync only clears the flag so the two views do not drive each other in a
        /// loop.
        /// </summary>
        void visibleTimeLineArea_OnMarginChange()
        {
            if (scrollChanded)
                scrollChanded = false;
            else
            {
                double per = (staticTimeLine.ActualWidth - visibleTimeLineArea.Width) == 0 ? 0 : 100 * visibleTimeLineArea.Margin.Left / (staticTimeLine.ActualWidth - visibleTimeLineArea.Width);
                ScrollToOffset(per * scroller.ScrollableWidth / 100);
            }
        }

        /// <summary>
        /// Worker thread body. It creates the renderer on the UI thread, then loops until shutdown:
        /// fetch the day's records, decide whether anything requires a repaint, render, and wait on
        /// the event for at most one second.
        /// </summary>
        private void UpdateTimeline()
        {
            Dispatcher.Invoke(new Action(delegate()
            {
                render = new RenderControl(800, 18);
                if (render.Initialized)
                    CurrentTimeLine.Items.Add(render.parent);
                // Read here because this loop runs on a worker thread and a ScrollViewer may only
                // be read on the UI thread.
                maxScrollerOffset = scroller.ScrollableWidth;
            }), null);

            // Dragging or clicking in the overview reaches the scroller through this handler.
            visibleTimeLineArea.OnMarginChange+=new OnMarginChangeDelegate(visibleTimeLineArea_OnMarginChange);

            scrollerOffset = minScrollerOffset = 0;

            // Starts true so an initial failed load is skipped; see the update at the end of the
            // loop.
            bool loadOK = true;
            bool mSingle_ = mSingle;

            IGalvoRiaTimeLine prevTimeLine = CurrentTimeLine;
            IGalvoRiaTimeLine newTimeLine = CurrentTimeLine;

            TimelineRecord[] prevAllSpanByDay = null;
            TimelineRecord[] prevAllEventLogByDay = null;
            TimelineRecord[] preSpanByDay = null;
            TimelineRecord[] prevEventLogByDay = null;

            while (updateTimelineRun)
            {
                if (GetTimeLine != null)
                {
                    // The scale is picked up here and committed to prevTimeLine only after a
                    // render, so a scale change keeps forcing a repaint until one happens.
                    if (prevTimeLine != CurrentTimeLine)
                    {
                        newTimeLine = CurrentTimeLine;
                    }
                    bool curLoadOK = GetTimeLine.Invoke(ArchiveDate, out allSpanByDay, out allEventLogByDay, out   SpanByDay, out EventLogByDay);

                    // Processes every successful load and also the first failed load that follows
                    // a success; further failures are skipped until the next success. Trace:
                    // success makes loadOK false, a failure is then processed and sets it true,
                    // and the next failure is skipped.
                    if (curLoadOK || !loadOK)
                    {
                        Dispatcher.Invoke(new Action(delegate()
                        {
                            scrollerOffset = scroller.HorizontalOffset;
                        }), null);

                        // Repaint when forced, when Single mode or the scale changed, when the
                        // scroller left the rendered range, or when any of the four arrays differs
                        // from the last rendered set.
                        if (repaintTimeline || mSingle_ != mSingle || prevTimeLine != newTimeLine
                            || scrollerOffset < minScrollerOffset || scrollerOffset > maxScrollerOffset
                            || !TheSame(prevAllSpanByDay, allSpanByDay)
                            || !TheSame(prevAllEventLogByDay, allEventLogByDay)
                            || !TheSame(preSpanByDay, SpanByDay)
                            || !TheSame(prevEventLogByDay, EventLogByDay))
                        {
                            prevAllSpanByDay = allSpanByDay;
                            prevAllEventLogByDay = allEventLogByDay;
                            preSpanByDay = SpanByDay;
                            prevEventLogByDay = EventLogByDay;
                            mSingle_ = mSingle;

                            // Cleared before rendering so a flag set by the UI during the render
                            // is kept unless the render itself fails.
                            repaintTimeline = false;

                            if (!updateTimelineBitmapTimer_Tick(prevTimeLine, newTimeLine, mSingle_))
                                repaintTimeline = true;

                            prevTimeLine = newTimeLine;

                            Dispatcher.Invoke(new Action(delegate()
                            {
                                scroller.UpdateLayout();
                            }), null);
                        }
                        loadOK = !curLoadOK;
                    }
                }

                // Timeout bounds the wait, so data is polled at least once a second even without a
                // signal.
                updateTimelineEvent.WaitOne(1000);
            }
            render.Dispose();
            render = null;
        }
    
        #endregion



        /// <summary>
        /// Stops the worker loop, drops all GetTimeLine subscribers and wakes the worker so it
        /// exits without waiting out its one-second timeout.
        /// </summary>
        public void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            updateTimelineRun = false;
            GetTimeLine = null;
            updateTimelineEvent.Set();
            Dispatcher.ShutdownStarted -= new EventHandler(Dispatcher_ShutdownStarted);
        }
        /// <summary>
        /// Stretches the overview grid and scroller to the control's width and rescales every
        /// timeline to it.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            timeLineGrid.Width = this.ActualWidth;
            scroller.Width = this.ActualWidth;
            SetTimeLinesWidth(timeLineGrid.Width);
        }
        /// <summary>
        /// Clamps the requested index to the list, so −1 selects the 24 h scale and 12 selects the
        /// 2 min scale; the worker notices the new CurrentTimeLine on its next pass.
        /// </summary>
        private void SetScale(int Scale)
        {
            if (Scale < 0)
                Scale = 0;

            if (Scale > CurrentTimeLines.Count - 1)
                Scale = CurrentTimeLines.Count - 1;

            CurrentTimeLine = CurrentTimeLines[Scale];
        }
        /// <summary>
        /// Rebuilds the scroller content with the timeline first and the markers after it, so the
        /// markers draw above it and the current marker above the hover marker.
        /// </summary>
        private void SetCurrentTimeLine()
        {
            scrollerGrid.Children.Clear();
            scroller.UpdateLayout();

            scrollerGrid.Children.Add((CurrentTimeLine as UserControl));
            scrollerGrid.Children.Add(tempPosition);
            scrollerGrid.Children.Add(currentPosition);

            scroller.UpdateLayout();
        }
        /// <summary>
        /// Scrolls so the current marker sits 20 px from the left edge, or half the base width (400
        /// px at 800) when Backward is set, then schedules a delayed sync.
        /// </summary>
        public void ScrollToCurrentPosition(bool Backward = false)
        {
            double backStep = Backward? currentBaseWidth / 2 : 20;

            scroller.ScrollToHorizontalOffset(currentPosition.Margin.Left - backStep);

            timerForScrollChange.Start();
        }
        /// <summary>
        /// Zoom slider: refreshes ArchiveDate from the calendar, switches scale and lets the
        /// debounce timer request the repaint.
        /// </summary>
        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ArchiveDate = calendarForArchive.SelectedDate.HasValue ? calendarForArchive.SelectedDate.Value : DateTime.Now;
            ArchiveDate -= ArchiveDate.TimeOfDay;

            SetScale((int)e.NewValue);
            resizeTimer.Stop();
            resizeTimer.Start();
        }
        private void scroller_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                ScrollToOffset(scroller.HorizontalOffset + 100);
            }
            else
            {
                ScrollToOffset(scroller.HorizontalOffset - 100);
            }
        }
        /// <summary>
        /// Ctrl with the wheel changes the zoom scale; a plain wheel scrolls 100 px per notch.
        /// </summary>
        private void scroller_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {

            if ((Keyboard.Modifiers & ModifierKeys.Control) > 0 )
            {
                if (e.Delta < 0)
                    slider1.Value += 1;
                else
                    slider1.Value -= 1;
            }
            else
            {
                if (e.Delta < 0)
                {
                    ScrollToOffset(scroller.HorizontalOffset + 100);
                }
                else
                {
                    ScrollToOffset(scroller.HorizontalOffset - 100);
                }
            }
        }
        /// <summary>
        /// Keeps ArchiveDate at midnight of the chosen day and wakes the worker to load it; a
        /// cleared selection is ignored.
        /// </summary>
        public void calendarForArchive_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!calendarForArchive.SelectedDate.HasValue)
                return;

            ArchiveDate = calendarForArchive.SelectedDate.Value;
            ArchiveDate -= ArchiveDate.TimeOfDay;

            updateTimelineEvent.Set();
        }
        /// <summary>
        /// Syncs the overview rectangle to the scroller by percent (offset 500 of 1000 scrollable
        /// puts it halfway along its free track) and requests a repaint when the offset leaves the
        /// rendered range.
        /// </summary>
        private void scroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            scrollerOffset = scroller.HorizontalOffset;
            double per = scroller.ScrollableWidth == 0 ? 0 : scrollerOffset * 100 / scroller.ScrollableWidth;
            visibleTimeLineArea.Margin = new Thickness(per * (staticTimeLine.ActualWidth - visibleTimeLineArea.Width) / 100, 0, 0, 0);

            if (scrollerOffset < minScrollerOffset || scrollerOffset > maxScrollerOffset)
            {
                repaintTimeline = true;
                updateTimelineEvent.Set();
            }

            scrollChanded = true;
        }
        /// <summary>
        /// Scrolls and immediately runs the sync, since calling it directly does not depend on a
        /// ScrollChanged event.
        /// </summary>
        private void ScrollToOffset(double offset)
        {
            scroller.ScrollToHorizontalOffset(offset);
            scroller_ScrollChanged(null, null);
        }
        /// <summary>
        /// A click on the rectangle is left unhandled; a click elsewhere on the overview centres
        /// the rectangle on the cursor, clamped to the track: with 800 px overview and 100 px
        /// rectangle, x 780 gives 700 and x 30 gives 0.
        /// </summary>
        private void visibleTimeLineArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender.GetType() == typeof(Rectangle))
            {
                e.Handled = false;
            }
            else
            {
                double x = (e.GetPosition(sender as Grid).X - visibleTimeLineArea.Width / 2);
                if (x < 0)
                    x = 0;
                visibleTimeLineArea.MarginEx = new Thickness(x + visibleTimeLineArea.Width > staticTimeLine.ActualWidth ? staticTimeLine.ActualWidth - visibleTimeLineArea.Width : x, 0, 0, 0);
            }
        }
        private void visibleTimeLineArea_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = false;
        }
        /// <summary>
        /// Dragging with the left button held applies the same clamped centring as a click.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                double x = (e.GetPosition(sender as Grid).X - visibleTimeLineArea.Width / 2);
                if (x < 0)
                    x = 0;
                visibleTimeLineArea.MarginEx = new Thickness(x + visibleTimeLineArea.Width > staticTimeLine.ActualWidth ? staticTimeLine.ActualWidth - visibleTimeLineArea.Width : x, 0, 0, 0);
            }
        }
    
        /// <summary>
        /// Keeps the overview rectangle's share of the overview width when the overview is resized:
        /// 100 px on 800 becomes 125 px on 1000.
        /// </summary>
        private void timeLineGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double oldWidth = staticTimeLine.Width;
            staticTimeLine.Width = (sender as Grid).ActualWidth;

            try
            {
                visibleTimeLineArea.Width = visibleTimeLineArea.Width * (staticTimeLine.Width / oldWidth);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Resizes everything to the control, flags the markers and the next static placement as a
        /// resize, repositions the static marker, then reassigns Time so PercentValue is rounded to
        /// a whole second and pushed to both markers.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            isResize = true;
            timeLineGrid.Width = this.ActualWidth;
            scroller.Width = this.ActualWidth;
            SetTimeLinesWidth(timeLineGrid.Width);
            currentPosition.IsResize = true;
            tempPosition.IsResize = true;
            currentPosition_OnPercentValueChanged(PercentValue);

            Time = Time;
        }
        /// <summary>
        /// Numpad minus and plus zoom out and in.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Subtract)
                ZoomOut();
            else if (e.Key == Key.Add)
                ZoomIn();
        }
        private void visibleTimeLineArea_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }
        private void staticTimeLine_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            currentPosition_OnPercentValueChanged(PercentValue);
        }
        #region Properties
        /// <summary>
        /// Write-only; the worker repaints when it sees the value differ from its copy.
        /// </summary>
        public bool Single
        {
            set
            {
                mSingle = value;
                updateTimelineEvent.Set();
            }
        }
        public DateTime Date
        {
            get
            {
                // Falls back to the calendar's display date when nothing is selected.
                return (this.calendarForArchive.SelectedDate.HasValue ? this.calendarForArchive.SelectedDate.Value : this.calendarForArchive.DisplayDate);
            }
            set
            {
                this.calendarForArchive.SelectedDate = value;
                // Called directly so ArchiveDate is refreshed and the worker woken as part of the
                // setter.
                calendarForArchive_SelectedDateChanged(null, null);
            }
        }

        /// <summary>
        /// Converts between the current marker's percent of the day and a clock time on Date,
        /// rounding to the nearest second.
        /// </summary>
        public DateTime Time
        {
            get
            {
                // Adding 50 before dividing by 100 rounds: 50 % gives 4320050 / 100 = 43200
                // seconds, which is 12:00:00.
                int secondOfDay = (int)(86400 * PercentValue + 50) / 100;
                int h = secondOfDay / 3600;
                secondOfDay -= h * 3600;
                int m = secondOfDay / 60;
                secondOfDay -= m * 60;
                try
                {
                    return new DateTime(Date.Year, Date.Month, Date.Day, h, m, secondOfDay);
                }
                catch
                {
                    // At 100 % the seconds reach 86400, so h is 24 and the constructor throws; the
                    // end of the day is returned instead.
                    return new DateTime(Date.Year, Date.Month, Date.Day, 23, 59, 59);
                }
            }
            set
            {
                // 06:00 is 21600 seconds, which gives 25 %.
                double st1 = value.TimeOfDay.TotalSeconds;
                PercentValue = 100 * st1 / 86400;
            }
        }
        /// <summary>
        /// Sets the markers from the time of day, reloads only when the date part differs from
        /// ArchiveDate, then selects that date in the calendar.
        /// </summary>
        public DateTime SelectedDateTime
        {
            set
            {
                Time = value;
                value -= value.TimeOfDay;

                if (ArchiveDate != value)
                {
                    ArchiveDate = value;
                    updateTimelineEvent.Set();
                }

                this.calendarForArchive.SelectedDate = value;
            }
        }
        /// <summary>
        /// The getter reads the active scale only; the setter applies the brush to all nine scales
        /// and the overview.
        /// </summary>
        public Brush LineAndTextStroke
        {
            get { return CurrentTimeLine.LineAndTextStroke; }
            set {
                for (int i = 0; i < CurrentTimeLines.Count; i++)
                    CurrentTimeLines[i].LineAndTextStroke = value;

                staticTimeLine.LineAndTextStroke = value;
            }
        }
        public Brush HintTempPositionTextForeground
        {
            get { return tempPosition.HintTextForeground; }
            set { tempPosition.HintTextForeground = value;}
        }
        public Brush HintTempPositionLineColor
        {
            get { return tempPosition.MarkerColor; }
            set { tempPosition.MarkerColor = value; }
        }
        public Brush HintTempPositionHintStroke
        {
            get { return tempPosition.HintStroke; }
            set { tempPosition.HintStroke = value; }
        }
        public Brush HintTempPositionHintFill
        {
            get { return tempPosition.HintFill; }
            set { tempPosition.HintFill = value; }
        }
        /// <summary>
        /// Colours both the scroller's current marker and the overview marker;
        /// StaticTimeLineCurrentPositionLineStroke can then change the overview one alone.
        /// </summary>
        public Brush HintCurrentPositionLineColor
        {
            get { return currentPosition.MarkerColor; }
            set { 
                currentPosition.MarkerColor = value;
                staticCurrentPosition.Stroke = value;}
        }
        public Brush StaticTimeLineCurrentPositionLineStroke
        {
            get { return staticCurrentPosition.Stroke; }
            set { staticCurrentPosition.Stroke = value; }
        }
        public Brush VisibleAreaRectangleStroke
        {
            get { return visibleTimeLineArea.Stroke; }
            set { visibleTimeLineArea.Stroke = value; }
        }
        public Brush VisibleAreaRectangleFill
        {
            get { return visibleTimeLineArea.Fill; }
            set { visibleTimeLineArea.Fill = value; }
        }
        public double VisibleAreaRectangleOpacity
        {
            get { return visibleTimeLineArea.Opacity; }
            set { visibleTimeLineArea.Opacity = value; }
        }
        /// <summary>
        /// The getter reads the current marker only; the setter applies to both markers and the
        /// overview line.
        /// </summary>
        public double HintTempAndCurrentLineWidth
        {
            get { return currentPosition.MarkerWidth; }
            set
            {
                currentPosition.MarkerWidth = value;
                tempPosition.MarkerWidth = value;
                staticCurrentPosition.StrokeThickness = value;
            }
        }
        
        /// <summary>
        /// Percent of the day, read from the current marker; setting it moves the current and hover
        /// markers together.
        /// </summary>
        public double PercentValue
        {
            get { return currentPosition.PercentValue; }
            set
            {
                currentPosition.PercentValue = value;
                tempPosition.PercentValue = value;
            }
        }
        #endregion

        #region PublicFunction
        /// <summary>
        /// Steps the zoom slider; its change handler performs the scale switch and SetScale clamps
        /// the index.
        /// </summary>
        public void ZoomIn()
        {
            slider1.Value++;
        }
        public void ZoomOut()
        {
            slider1.Value--;
        }
        #endregion

    
    }
}
