/*
 * Hosts a native timeline renderer inside WPF. The constructor builds a Border holding a Grid with
 * an Image whose source is a D3DImage, then asks the native library for a window index sized to
 * the requested width and height. Repaint is called with the visible width and horizontal offset.
 * It resizes and shifts the Border, fetches a Direct3D9 back-buffer surface for that index, binds
 * it to the D3DImage between Lock and Unlock, and lets the native side draw into it. Failures
 * either ask the native side to reset the window or, after repeated front-buffer loss or an
 * exception, swap in a fresh D3DImage. Dispose releases the native window index.
 */
#region Using Directives

using System;
using System.ComponentModel;

using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows;
using GalvoRia.Archive.BaseTypes.Structs;

#endregion

namespace GalvoRia.Archive.GUI.TimeLine
{
    /// <summary>
    /// Static P/Invoke declarations for the native renderer. Every entry point uses the cdecl
    /// convention, and every one except the attach call takes the window index that the attach call
    /// returned.
    /// </summary>
    class avc_play
    {
        /// <summary>
        /// The constructor treats a negative result as failure and any other result as the window
        /// index. It passes zeros for the source size and the control size for the destination.
        /// </summary>
        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AttachTimelineWindow(uint SrcWidth,
                                                   uint SrcHeight,
                                                   uint DstWidth,
                                                   uint DstHeight);
        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DetachWindow(uint WindowInx);

        /// <summary>
        /// Returns whether the native window could be reset; RecreateRenderer reports this result
        /// as its own.
        /// </summary>
        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ResetWindow(uint WindowInx);
        /// <summary>
        /// The three offsets and widths and the record arrays are passed by ref, so the native side
        /// can write values back into them. Each array travels with its own count.
        /// </summary>
        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void BuildTimeline(uint WindowInx, bool Single, int partsInDay, double PercentValue, double baseWidth, 
                                                ref double scrollerOffset, ref double renderWidth,ref double renderOffset, 
                                                int allSpanCnt, ref TimelineRecord[] allSpans, int allEventCnt, ref TimelineRecord[] allEvents,
                                                int SpanCnt, ref TimelineRecord[] Spans, int EventCnt, ref TimelineRecord[] Events);

        /// <summary>
        /// Repaint treats IntPtr.Zero as failure and otherwise hands the pointer to D3DImage as an
        /// IDirect3DSurface9.
        /// </summary>
        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetBackBuffer(uint WindowInx, uint Width, uint Height);

        /// <summary>
        /// Returns whether a frame was drawn; Repaint discards the dt value.
        /// </summary>
        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Render(uint WindowInx, out long dt);

    }
    public class RenderControl : IDisposable
    {
        #region Fields

          /// <summary>
          /// Holds a meaningful value only when Initialized is true.
          /// </summary>
          public uint WindowInx;
          private uint Width, Height;
          /// <summary>
          /// Set only when the attach call ran outside design mode and returned a non-negative
          /// index.
          /// </summary>
          public bool Initialized = false;
          /// <summary>
          /// Last applied left margin, so Repaint rebuilds parent.Margin only when the offset
          /// actually changes.
          /// </summary>
          public double Offset = 0;
          /// <summary>
          /// The element callers place in their layout; Repaint sets its width and left margin to
          /// the visible region.
          /// </summary>
          public Border parent;
          public Image m_image = new Image();
          /// <summary>
          /// Repaint may replace this instance, and when it does it reassigns m_image.Source at the
          /// same time.
          /// </summary>
          private D3DImage d3dimg = new D3DImage();

        #endregion //Fields

        #region Constructors

          public RenderControl(uint Width, uint Height)
          {
              int inx = -1;
              parent = new Border();
              parent.BorderThickness = new Thickness(0,0,0,0);
              parent.VerticalAlignment = VerticalAlignment.Top;
              parent.HorizontalAlignment = HorizontalAlignment.Left;
              parent.Child = new Grid() { Name = "renderGrid" };
              ((Grid)parent.Child).Children.Add(m_image);
              m_image.VerticalAlignment = VerticalAlignment.Stretch;
              m_image.HorizontalAlignment = HorizontalAlignment.Stretch;
              m_image.Source = d3dimg;

              this.Width = Width;
              this.Height = Height;

              // In the designer the native library is not called, so inx stays -1 and the
              // constructor returns with Initialized false.
              if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                  inx = avc_play.AttachTimelineWindow(0, 0, Width, Height);
              if (inx < 0)
              { 
                  return; 
              }
              Initialized = true;
              WindowInx = (uint)inx;
          }

        #endregion //Constructors

        #region Public Methods
          /// <summary>
          /// Five consecutive Repaint calls with no front buffer, or a single exception, trigger
          /// replacement of the D3DImage.
          /// </summary>
          const int MaxFrontBufferUnavailableCnt = 5;
          private int FrontBufferUnavailableCnt = 0;
          /// <summary>
          /// Returns false when the native reset reports failure or throws. Repaint calls it but
          /// does not read the result.
          /// </summary>
          private bool RecreateRenderer()
          {
              try
              {
                  if (!avc_play.ResetWindow(WindowInx))
                  {
                      return false;
                  }
              }
              catch
              {
                  return false;
              }
              return true;
          }

          /// <summary>
          /// Returns true only when a surface was bound and the native Render call succeeded; every
          /// other path returns false.
          /// </summary>
          public bool Repaint(double visibleWidth, double visibleOffset)
          {
              bool retVal = false;
              try
              {
                  #region if(d3dimg.IsFrontBufferAvailable)
                  if (d3dimg.IsFrontBufferAvailable)
                  {
                      // Resetting here makes the counter count consecutive unavailable frames
                      // only.
                      FrontBufferUnavailableCnt = 0;
                      #region Calc size

                      // Truncates the width, so 640.7 becomes 640. Height keeps the value given to
                      // the constructor.
                      Width = (uint)visibleWidth;
                      parent.Width = visibleWidth;
                      if (Offset != visibleOffset)
                      {
                          Offset = visibleOffset;
                          parent.Margin = new Thickness(visibleOffset, 0, 0, 0);
                      }
                      #endregion

                      IntPtr bckBuff = avc_play.GetBackBuffer(WindowInx, Width, Height);
                      if (bckBuff != IntPtr.Zero)
                      {
                          // D3DImage requires Lock before SetBackBuffer and AddDirtyRect, and
                          // Unlock afterwards.
                          d3dimg.Lock();
                          try
                          {
                              d3dimg.SetBackBuffer(D3DResourceType.IDirect3DSurface9, bckBuff);
                          }
                          catch
                          {
                              // Unlocks before returning so the image is not left locked after the
                              // failed bind.
                              d3dimg.Unlock();
                              RecreateRenderer();
                              return false;
                          }
                          long dt;
                          retVal = avc_play.Render(WindowInx, out dt);
                          // The whole surface is marked dirty only after a successful render, so
                          // WPF presents the new frame.
                          if (retVal)
                              d3dimg.AddDirtyRect(new Int32Rect(0, 0, d3dimg.PixelWidth, d3dimg.PixelHeight));
                          d3dimg.Unlock();
                      }
                      else
                      {
                          RecreateRenderer();
                          return false;
                      }
                  }
                  else
                  {
                      FrontBufferUnavailableCnt++;
                  }
                  #endregion
              }
              catch (Exception)
              {
                  // Forcing the counter to the maximum makes the block below replace the D3DImage
                  // immediately.
                  FrontBufferUnavailableCnt = MaxFrontBufferUnavailableCnt;
              }
              // For example, five calls in a row with IsFrontBufferAvailable false bring the
              // counter to 5. The image source is then replaced and the counter returns to 0.
              if (FrontBufferUnavailableCnt >= MaxFrontBufferUnavailableCnt)
              {
                  FrontBufferUnavailableCnt = 0;
                  m_image.Source = null;
                  d3dimg = null;
                  d3dimg = new D3DImage();
                  m_image.Source = d3dimg;
              }
              return retVal;
          }

          /// <summary>
          /// Detaches renderer 
          /// </summary>
          public void Dispose()
          {
              // The native window is released using the stored index.
              d3dimg = null;
              avc_play.DetachWindow(WindowInx);
          }
       
        #endregion //Public Methods

    }
}
