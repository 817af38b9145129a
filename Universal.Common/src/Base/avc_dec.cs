/*
 * Binds the native playback and decoding libraries. The avc_play.dll imports create render windows
 * and polyscreen layouts, run decoders and assign them to frames, draw on-screen text, and handle
 * rendering, zoom, capture and rollback; the avc_dec.dll imports act on decoder streams directly.
 * A few managed wrappers keep process-wide state around them: renderer settings are cached so the
 * native setter runs only on a change, RunDecoder and StopDecoder keep CurrentStreamNumber in step
 * with the decoders started and stopped, and InitGraphics prepares geometry once and then loads
 * the status texts. When the native start fails, RunDecoder can free decoders through the
 * CloseExtraDecoders hook and retry once.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Universal.Common.Polyscreen;
using GalvoRia.Realtime.BaseTypes.Structs;
using GalvoRia.Realtime.RealtimeClient;

namespace Universal.Common.Base
{
    public class avc_dec
    {
        /// <summary>
        /// Integer point passed by value to SetAdapter; the constructor truncates toward zero, so
        /// (12.7, -3.9) becomes (12, -3).
        /// </summary>
        public struct POINT
        {
            public int x;
            public int y;
            public POINT(Point p)
            {
                x = (int)p.X;
                y = (int)p.Y;
            }
        }
        public delegate bool CloseExtraDecodersDelegate();
        /// <summary>
        /// Optional hook that RunDecoder calls after a failed decoder start; a true result triggers
        /// exactly one retry, while false or a null hook leaves the failure in place.
        /// </summary>
        public static CloseExtraDecodersDelegate CloseExtraDecoders = null;
        /// <summary>
        /// Count of decoders started through RunDecoder and not yet stopped through StopDecoder;
        /// CheckStreamLimit compares it with MAX_STREAM_NUMBER.
        /// </summary>
        public static volatile int CurrentStreamNumber = 0;
        /// <summary>
        /// Cached copies of renderer settings. They start at false and 0, so the wrappers below
        /// skip a first call that asks for those same values and do not send it to native code.
        /// </summary>
        public static bool ShowStatistics = false;
        public static bool SkipFrames = false;
        public static int SurfaceFormat = 0;
        public static bool GraphicsInitialized = false;
        public static uint MAX_WINDOW_COUNT = 64;
        public static uint MAX_FRAMES_IN_WINDOW = 128;
        public static uint PRESENTS_PER_SECOND = 25;
        /// <summary>
        /// Computed once during type initialization from the PRESENTS_PER_SECOND value declared
        /// above it, 25 * 2 = 50; assigning PRESENTS_PER_SECOND later does not update it.
        /// </summary>
        public static uint DEFAULT_PRESENTATION_FREQUENCY = PRESENTS_PER_SECOND * 2;
        /// <summary>
        /// 1024 * 4096 = 4,194,304 bytes.
        /// </summary>
        public const int MaxBufferSizeDefault = 1024 * 4096;
        public const int MAX_ZOOM_COEF = 64;
        public const int MAX_VOLUME = 65535;
        public const int HIK_FILE_HEADER_SIZE = 40;
        public const int DAHUA_FILE_HEADER_SIZE = 128;
        /// <summary>
        /// Sized from MAX_WINDOW_COUNT and MAX_FRAMES_IN_WINDOW at type initialization, 64 by 128
        /// entries; changing those fields afterwards does not resize the array, so indices must
        /// stay within the sizes in effect at that time.
        /// </summary>
        public static int[,] FrameLink = new int[MAX_WINDOW_COUNT, MAX_FRAMES_IN_WINDOW];

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool InitializeGraphics(uint MaxFrameWidth, uint MaxFrameHeight, uint PresentsPerSecond, uint MaxZoneCount, uint PolyscreenShapeCount, int[] FrameCount, int[] SquarerX, int[] SquarerY, int[] Geometry);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AddPolyscreenShape(uint FrameCount, uint SquarerX, uint SquarerY, RECT[] Geometry);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ChangePolyscreenShape(uint PolyscreenShapeInx, uint FrameCount, uint SquarerX, uint SquarerY, RECT[] Geometry);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool RemovePolyscreenShape(uint PolyscreenShapeInx);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDefaultText([MarshalAs(UnmanagedType.LPWStr)] string DefaultText);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetArchiveText([MarshalAs(UnmanagedType.LPWStr)] string ArchiveText);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetNoArchiveText([MarshalAs(UnmanagedType.LPWStr)] string NoArchiveText);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetNotAvailableText([MarshalAs(UnmanagedType.LPWStr)] string NotAvailableText);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetNotSupportedText([MarshalAs(UnmanagedType.LPWStr)] string NotSupportedText);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetBackgroundColor(byte R, byte G, byte B);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetForegroundColor(byte R, byte G, byte B);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetFlickeringCompensation(bool FlickeringCompensation);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DestroyGraphics();

        /// <summary>
        /// These three setters are private and reached only through the caching wrappers below, so
        /// the cached fields and the values last sent to native code move together.
        /// </summary>
        [DllImport("avc_play.dll", EntryPoint = "SetShowStatistics", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetShowStatistics(bool ShowStatistics);
        [DllImport("avc_play.dll", EntryPoint = "SetSkipFrames", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetSkipFrames(bool SkipFrames);
        [DllImport("avc_play.dll", EntryPoint = "SetSurfaceFormat", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetSurfaceFormat(int SurfaceFormat);
        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetEnableOSD(bool EnableOSD);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ShowOSD(bool NeedOSD);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOSDEnableForDecoder(uint DecoderInx, uint LineInx, bool Enable);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOSDforDecoder(uint DecoderInx, uint LineInx, [MarshalAs(UnmanagedType.LPWStr)] string Text);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOSDforWindow(uint WindowInx, uint LineInx, [MarshalAs(UnmanagedType.LPWStr)] string Text);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AttachWindow(uint SrcWidth, uint SrcHeight, uint DstWidth, uint DstHeight, bool useAlpha);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DetachWindow(uint WindowInx);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ResetWindow(uint WindowInx);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClearFrame(uint WindowInx, int FrameInx);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool InitializePolyscreen(uint WindowInx, uint PolyscreenInx, bool StoreProportions);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetProportional(uint WindowInx, bool StoreProportions);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClosePolyscreen(uint WindowInx);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OnPaint(uint WindowInx);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SwitchFullscreenMode(uint WindowInx);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DefineFrameInx(uint WindowInx, int cx, int cy);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool MinimalFrameSize(uint PolyscreenInx, int FrameInx);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetZoom(uint WindowInx, int FrameInx, int cx, int cy, int ZoomCoef);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void MoveFrame(uint WindowInx, int FrameInx, int cx, int cy, int ZoomCoef);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SaveCursorPoint(uint WindowInx, int FrameInx, int cx, int cy, int ZoomCoef, bool flag);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetFrameNotAvailable(uint WindowInx, int FrameInx);

        /// <summary>
        /// Raw native start, wrapped by RunDecoder. A byte result of 0 means failure, and
        /// DecoderInx is passed by reference so native code can write the index back.
        /// </summary>
        [DllImport("avc_play.dll", EntryPoint = "RunDecoder", CallingConvention = CallingConvention.Cdecl)]
        private static extern byte RunDecoderInt(ref int DecoderInx, bool GetVideo, bool GetAudio, bool ArchiveView);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool StartAudio(uint DecoderInx);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetArchiveState(uint WindowInx, int State);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDecoderState(uint DecoderInx, int State);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool AssignFrameToDecoder(uint DecoderInx, uint WindowInx, int FrameInx);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetZones(int DecoderInx, RECT[] ZoneList, byte[] ZoneType, uint ZoneCount, int FullWidth, int FullHeight);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ShowDefaultText(uint DecoderInx);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CreateOneFrameWindow(uint SrcWidth, uint SrcHeight, uint DstWidth, uint DstHeight, bool useAlpha, int DecoderInx, bool StoreProportions);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CreateOneFrameWindowEx(uint SrcWidth, uint SrcHeight, uint DstWidth, uint DstHeight, bool useAlpha, int DecoderInx, bool StoreProportions, bool EnableText);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetBackBuffer(uint WindowInx, uint Width, uint Height);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Render(uint WindowInx, out long dt);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ResetDateTime(uint WindowInx, long dtStart, bool Backward);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CaptureFrameSize(uint DecoderInx);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CaptureFrameToBitmap(uint DecoderInx, int ImgWidth, int ImgHeight, [MarshalAs(UnmanagedType.LPWStr)] string filename, int Format, int Quality);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetVolume(uint Volume);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool RollbackRender(uint WindowInx, int[] rollback_frame, long[] rollback_dt);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetRollbackState(uint DecoderInx, int State);

        /// <summary>
        /// Unlike most neighbours, this comes from avc_dec.dll and takes a signed decoder index.
        /// </summary>
        [DllImport("avc_dec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_set_save_rollback(int DecoderInx, bool save_rollback);

        /// <summary>
        /// start_time and final_time are passed by reference, so native code can read them and
        /// write new values back.
        /// </summary>
        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CreateRollbackResult CreatePlayRollback(uint RollbackDecoderInx, uint DecoderInx, ref long start_time, ref long final_time);

        [DllImport("avc_dec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_set_play_rollback(int DecoderInx, RollbackState play_rollback);

        [DllImport("avc_dec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void stream_set_rollback_position(int DecoderInx, long time);

        [DllImport("avc_dec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool open_domination_stream(int n, byte imageCodecType, bool IsInvertedColors);

        [DllImport("avc_dec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void close_domination_stream(int n);

        [DllImport("avc_dec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int write_frame_with_offset(int n, int stream_index, byte[] buf, int offset, int count, int flags);

        [DllImport("avc_play.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetAdapter(uint WindowInx, POINT screenSpacePoint);

        /// <summary>
        /// Forwards to native code only when the requested value differs from the cached one, and
        /// stores it first so the cache always matches what was last sent.
        /// </summary>
        public static void SetShowFrequency(bool NewShowStatistics)
        {
            if (ShowStatistics != NewShowStatistics)
            {
                ShowStatistics = NewShowStatistics;
                SetShowStatistics(ShowStatistics);
            }
        }
        /// <summary>
        /// Same change-only rule as SetShowFrequency, applied to frame skipping.
        /// </summary>
        public static void SetSkipFramesInRenderer(bool NewSkipFrames)
        {
            if (SkipFrames != NewSkipFrames)
            {
                SkipFrames = NewSkipFrames;
                SetSkipFrames(SkipFrames);
            }
        }
        /// <summary>
        /// Same change-only rule; the format number is passed to native code unchanged.
        /// </summary>
        public static void SetSurfaceFormatInRenderer(int NewSurfaceFormat)
        {
            if (SurfaceFormat != NewSurfaceFormat)
            {
                SurfaceFormat = NewSurfaceFormat;
                SetSurfaceFormat(SurfaceFormat);
            }
        }
        /// <summary>
        /// Shows an informational message box only when the count is exactly MAX_STREAM_NUMBER; any
        /// other count returns silently.
        /// </summary>
        private static void CheckStreamLimit()
        {
            if (CurrentStreamNumber == MAX_STREAM_NUMBER)
                MessageBox.Show("Достигнуто максимальное количество уникальных каналов в конфигурации. Максимальное количество 128", "", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
        }
        public const int MAX_STREAM_NUMBER = 128;
        public static bool RunDecoder(ref int DecoderInx, bool GetVideo, bool GetAudio, bool ArchiveView, string OSDLine0, bool OSDLine1Enable)
        {
            byte result = RunDecoderInt(ref DecoderInx, GetVideo, GetAudio, ArchiveView);
            if (result == 0)
            {
                if (CloseExtraDecoders != null)
                {
                    if (CloseExtraDecoders())
                    {
                        result = RunDecoderInt(ref DecoderInx, GetVideo, GetAudio, ArchiveView);
                    }
                }
                if (result == 0)
                {
                    CheckStreamLimit();
                    return false;
                }
            }
            // Reached only after a non-zero result, so the count rises only for a decoder that
            // native code reported as started.
            CurrentStreamNumber++;
            avc_dec.SetOSDforDecoder((uint)DecoderInx, 0, OSDLine0);

            avc_dec.SetOSDEnableForDecoder((uint)DecoderInx, 1, OSDLine1Enable);
            return true;
        }
        [DllImport("avc_play.dll", EntryPoint = "StopDecoder", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool StopDecoderInt(uint DecoderInx, bool skip_rest);
        /// <summary>
        /// Always stops with skip_rest true and lowers the count only when native code reports
        /// success, keeping it in step with the increments in RunDecoder.
        /// </summary>
        public static void StopDecoder(uint DecoderInx)
        {
            if (StopDecoderInt(DecoderInx, true))
                CurrentStreamNumber--;
        }
        /// <summary>
        /// Idempotent once it succeeds. A failed PrepareGeometry leaves GraphicsInitialized false,
        /// so the next call tries again, and the status texts are set only after geometry has
        /// succeeded.
        /// </summary>
        static public bool InitGraphics()
        {
            if (GraphicsInitialized)
                return true;
            GraphicsInitialized = PolyScreenBase.PrepareGeometry();
            if (!GraphicsInitialized)
                return false;
            UpdateMessages();
            return true;
        }
        /// <summary>
        /// Turns on-screen text off, sets a gray foreground of 80,80,80 and loads the Russian
        /// status texts for archive search, no record, camera unavailable and unsupported format;
        /// it can be called again to reapply them.
        /// </summary>
        static public void UpdateMessages()
        {
            avc_dec.SetEnableOSD(false);
            avc_dec.SetForegroundColor(80, 80, 80);
            avc_dec.SetArchiveText("Поиск записи");
            avc_dec.SetNoArchiveText("Нет записи");

            avc_dec.SetNotAvailableText("Камера \n недоступна");
            avc_dec.SetNotSupportedText("Формат не поддерживается");
        }
    }
}
