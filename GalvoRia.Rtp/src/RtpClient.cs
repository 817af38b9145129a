/*
 * Wraps a native client library through P/Invoke and routes its frame callbacks to a parser
 * registered for each stream. Setup runs once, through either stream_init or init_retranslator,
 * and a shared Inited flag guards it; create_profile runs stream_init(false) itself if neither has
 * run yet. Login and password are packed into bytes and registered as native profiles, which are
 * identified by the index the library returns. add_user uses the common profile when one exists
 * and otherwise looks up a per-IP entry in the profiles map. stream_start stores the parser under
 * its rt_stream key before starting the native stream, so the callback can find that parser when
 * frames arrive.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;

using System.IO;

using GalvoRia.Rtp.RtpBase;

using GalvoRia.Rtp.Enums;
using GalvoRia.Rtp.Interfaces;

namespace GalvoRia.Rtp
{
    public static class RtpClient
    {
        //-------------------------------------------------------------------------
        #region RTP Core Imports

        private const string LibFileName = "av_client.dll";

        public const int FIND_STREAM_INFO = 0x2;

        /// <summary>
        /// stream_init(false) passes a null delegate here, so no managed frame callback is
        /// registered.
        /// </summary>
        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void stream_init([In][MarshalAs(UnmanagedType.FunctionPtr)] Delegate write_frame);

        // StreamCallbacks

        [DllImport(LibFileName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool stream_callbacks_init([MarshalAs(UnmanagedType.LPWStr)]string filename,
                                [MarshalAs(UnmanagedType.LPWStr)]string write_frame_name,
                                [MarshalAs(UnmanagedType.LPWStr)]string set_audio_codec_name,
                                [MarshalAs(UnmanagedType.LPWStr)]string set_video_codec_name,
                                bool retranslator);


        // log
        [DllImport(LibFileName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void set_logfilename([MarshalAs(UnmanagedType.LPWStr)]string filename);

        // profile
        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        private static extern int add_profile(byte[] buf, int size);

        /// <summary>
        /// Overwrites the credentials of an existing profile index in place; change_common_profile
        /// uses this instead of creating a new profile.
        /// </summary>
        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool change_profile(int profile_inx, byte[] buf, int size);

        /// <summary>
        /// Bound to the add_client_user export; the public add_user overload chooses the profile
        /// index before calling it.
        /// </summary>
        [DllImport(LibFileName, EntryPoint = "add_client_user", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool add_user(int profile_inx, int ip, int server_inx, byte[] coded_guid, ushort user_id);

        [DllImport(LibFileName, EntryPoint = "remove_client_user", CallingConvention = CallingConvention.Cdecl)]
        public static extern void remove_user(int ip, int server_inx);

        // live
        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_start(int ip, int server_inx, int rt_stream, [MarshalAs(UnmanagedType.LPWStr)]string filename);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_pause(int rt_stream);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_play(int rt_stream);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_replay(int rt_stream, [MarshalAs(UnmanagedType.LPWStr)]string clock, double scale);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool get_audio_codec(int rt_stream, out RtpBase.Structs.audio_parameters audio_param);
        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool get_video_codec(int rt_stream, out RtpBase.Structs.video_parameters video_param);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_set_enable_video(int rt_stream, int video_stream);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_set_enable_audio(int rt_stream, int audio_stream);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_set_coded_access(int rt_stream, int ip);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern RtpBase.Enums.StreamOnLineState get_stream_state(int rt_stream);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void stream_close(int rt_stream);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void close_streams();
        
        #endregion RTP Core Imports
        //-------------------------------------------------------------------------

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]    // !!! (используется для совместимости с C++ dll)
        private delegate int WRITE_FRAME_CALLBACK(int n, IntPtr pSample, int size, int flags);

        /// <summary>
        /// Whichever of stream_init or init_retranslator runs first sets this flag, and after that
        /// both return early, so the two modes cannot both be initialized.
        /// </summary>
        private static bool Inited = false;
        /// <summary>
        /// The delegate is kept in a static field so it stays reachable for as long as native code
        /// holds its function pointer; if it were collected, the native side would call into freed
        /// memory.
        /// </summary>
        private static WRITE_FRAME_CALLBACK myCallBack = null;

        /// <summary>
        /// Maps rt_stream handles to parsers. Every read and write locks on this dictionary,
        /// because the native callback reads it while stream_start writes to it.
        /// </summary>
        private static Dictionary<int, IBaseParser> parsers = new Dictionary<int, IBaseParser>();

        /// <summary>
        /// Keyed by IP; each value is a profile index. add_user reads it only when no common
        /// profile is set.
        /// </summary>
        private static Dictionary<int, int> profiles = new Dictionary<int, int>();

        //---------------------------------------
        private static int WriteFrameCallbackFunction(int rt_stream, IntPtr pSample, int size, int flags)
        {
            // The parser is looked up inside the lock but called outside it, so a slow parser does
            // not block stream_start from registering other streams.
            IBaseParser parser = null;
            lock (parsers)
            {
                if (parsers.ContainsKey(rt_stream)) parser = parsers[rt_stream];
            }
            // The native side gets -1 for a stream with no registered parser.
            if (parser == null) return -1;
            //---------------
            try
            {
                // Exceptions are swallowed so that none crosses the native boundary, and 0 is
                // still returned even if the parser threw.
                parser.WriteFrameCallbackFunction(pSample, size, flags);
            }
            catch
            {
            }
            
            return 0;
        }

        /// <summary>
        /// Calling this a second time does nothing, even with a different use_callback, so call it
        /// with true before any create_profile call if callbacks are wanted.
        /// </summary>
        public static void stream_init(bool use_callback)
        {
            // инициализирует memory-map client streams
            if (Inited) return;

            Inited = true;

            if (use_callback) myCallBack = new WRITE_FRAME_CALLBACK(WriteFrameCallbackFunction);

            stream_init(myCallBack);
        }

        public static bool init_retranslator()
        {
            // инициализирует memory-map клиента retranslator_streams
            if (Inited) return true;

            Inited = true;
            // stream_init is never called on this path, so WriteFrameCallbackFunction is not
            // registered and the parsers map is not used.
            return stream_callbacks_init("AV_SERVER.DLL", "_put_frame@20", "set_audio_codec", "set_video_codec", true);
        }

        private static byte[] LoginPasswordToByteArray(string Login, string Password)
        {
            byte[] buf;
            using (MemoryStream ms = new MemoryStream())
            {
                // BinaryWriter.Write(string) writes a 7-bit-encoded length prefix followed by the
                // UTF-8 bytes. For example, Login "ab" and Password "c" produce 02 61 62 01 63,
                // which is 5 bytes.
                BinaryWriter writer = new BinaryWriter(ms);
                writer.Write(Login);
                writer.Write(Password);

                buf = ms.ToArray();
            }
            return buf;
        }

        /// <summary>
        /// Returns the index the native side assigns; callers such as change_common_profile treat a
        /// negative value as failure.
        /// </summary>
        public static int create_profile(string Login, string Password)
        {
            // профиль: массив Login+Password видеокамер

            if (!Inited)
            {
                // This sets Inited with callbacks off, so a later stream_init(true) call does
                // nothing.
                stream_init(false);
            }

            byte[] buf = LoginPasswordToByteArray(Login, Password);

            int n = add_profile(buf, buf.Length);
            buf = null;
            return n;
        }

        // для уменьшения количества создаваемых профилей
        // общий профиль 
        private static int common_profile = -1;

        /// <summary>
        /// Once set, add_user ignores the per-IP profiles map for every user.
        /// </summary>
        public static void create_common_profile(string Login, string Password)
        {
            common_profile = create_profile(Login, Password);
        }

        public static bool change_common_profile(string Login, string Password)
        {
            // -1 means no common profile exists yet, so one is created, and success is judged by a
            // non-negative index.
            if (common_profile < 0)
            {
                common_profile = create_profile(Login, Password);
                return common_profile >= 0;
            }
            else
            {
                bool rc;
                // The existing index is updated in place instead of allocating a new profile.
                byte[] buf = LoginPasswordToByteArray(Login, Password);
                rc = change_profile(common_profile, buf, buf.Length);
                buf = null;
                return rc;
            }
        }

        public static bool add_user(int ip, int server_inx, byte[] coded_guid, ushort user_id)
        {
            int p = common_profile;
            // With no common profile, the profile must come from the profiles map for this IP.
            if (p < 0)
            {
                try
                {
                    // The dictionary indexer throws KeyNotFoundException for an unknown ip, and
                    // the catch turns that into false.
                    p = profiles[ip];
                }
                catch
                {
                    return false;
                }
            }
            return add_user(p, ip, server_inx, coded_guid, user_id);
        }

        public static bool stream_start(IBaseParser parser, int server_inx, int rt_stream, string filename)
        {

            // A null parser leaves any earlier registration for this rt_stream in place; a
            // non-null one replaces it.
            if (parser != null)
            {
                lock (parsers)
                {
                    if (parsers.ContainsKey(rt_stream)) parsers[rt_stream] = parser;
                    else parsers.Add(rt_stream, parser);
                }
            }

            // The ip argument is always passed as 0 on this path.
            return stream_start(0 /*ip*/, server_inx, rt_stream, filename);
        }

    }


}
