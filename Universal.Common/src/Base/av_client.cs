/*
 * Wraps a native streaming library. It starts the library once, registers login/password profiles,
 * attaches users to a profile, and starts and controls numbered real-time streams. Frames coming
 * back from native code arrive through one callback, which looks up the parser registered for that
 * stream number in a shared dictionary and hands it the raw sample. The expected order is
 * initialization (stream_init or init_retranslator), then a profile, then add_user, then the
 * parser-taking stream_start; create_profile starts the library by itself if nothing has. All
 * state is static, so every caller in the process shares the same initialization flag, profiles
 * and parser table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using GalvoRia.Realtime.BaseTypes.Structs;
using GalvoRia.Realtime.RealtimeBase;
using GalvoRia.Realtime.RealtimeClient;

namespace Universal.Common.Base
{
    public static class av_client
    {
        /// <summary>
        /// Every import below loads its entry point from this one library file.
        /// </summary>
        private const string LibFileName = "av_client.dll";
        public const int FIND_STREAM_INFO = 2;
        /// <summary>
        /// Shared by stream_init and init_retranslator, so only the first of the two ever reaches
        /// native code; later calls to either return at once.
        /// </summary>
        private static bool Inited = false;
        private delegate int WRITE_FRAME_CALLBACK(int n, IntPtr pSample, int size, int flags);
        /// <summary>
        /// Holds the managed delegate handed to native code; keeping it in a static field keeps it
        /// reachable, so the garbage collector cannot reclaim it while the library may still call
        /// through the pointer.
        /// </summary>
        private static WRITE_FRAME_CALLBACK myCallBack = null;
        /// <summary>
        /// Maps a stream number to the parser that receives its frames; written by stream_start and
        /// read from the native callback, so every access is made under a lock on this dictionary.
        /// </summary>
        private static Dictionary<int, IBaseParser> parsers = new Dictionary<int, IBaseParser>();
        private static Dictionary<int, int> profiles = new Dictionary<int, int>();
        /// <summary>
        /// Index of the profile shared by all users; -1 means none has been created yet, and
        /// add_user then falls back to the per-address lookup in profiles.
        /// </summary>
        private static int common_profile = -1;

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void stream_init([In, MarshalAs(UnmanagedType.FunctionPtr)] MulticastDelegate write_frame);

        /// <summary>
        /// Registers callbacks by name rather than by delegate: a library file name and the export
        /// names for frame delivery and for the audio and video codec settings are handed to native
        /// code.
        /// </summary>
        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool stream_callbacks_init([MarshalAs(UnmanagedType.LPWStr)] string filename, [MarshalAs(UnmanagedType.LPWStr)] string write_frame_name, [MarshalAs(UnmanagedType.LPWStr)] string set_audio_codec_name, [MarshalAs(UnmanagedType.LPWStr)] string set_video_codec_name, bool retranslator);

        // Установка протоколирования
        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void set_logfilename([MarshalAs(UnmanagedType.LPWStr)] string filename);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        private static extern int add_profile(byte[] buf, int size);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool change_profile(int profile_inx, byte[] buf, int size);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool add_user(int profile_inx, int ip, int server_inx, byte[] coded_guid, ushort user_id);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void remove_user(int ip, int server_inx);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_start(int ip, int server_inx, int rt_stream, [MarshalAs(UnmanagedType.LPWStr)]string filename);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_pause(int rt_stream);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_play(int rt_stream);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_replay(int rt_stream, [MarshalAs(UnmanagedType.LPWStr)] string clock, Double scale);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool get_audio_codec(int rt_stream, out audio_parameters audio_param);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool get_video_codec(int rt_stream, out video_parameters video_param);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_set_enable_video(int rt_stream, int video_stream);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_set_enable_audio(int rt_stream, int audio_stream);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stream_set_coded_access(int rt_stream, int ip);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern StreamOnLineState get_stream_state(int rt_stream);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void stream_close(int rt_stream);

        [DllImport(LibFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void close_streams();

        /// <summary>
        /// Called by native code for each frame of stream rt_stream. Returns -1 when no parser is
        /// registered for that number and 0 otherwise, even when the parser throws, because the
        /// exception is swallowed here instead of propagating into the native caller.
        /// </summary>
        private static int WriteFrameCallbackFunction(int rt_stream, IntPtr pSample, int size, int flags)
        {
            IBaseParser parser = null;
            // The parser is fetched under the lock but invoked after the lock is released, so a
            // slow parser does not block stream_start from registering other streams.
            lock (parsers)
            {
                if (parsers.ContainsKey(rt_stream))
                {
                    parser = parsers[rt_stream];
                }
            }
            if (parser == null)
                return -1;
    
    
            try
            {
                parser.WriteFrameCallbackFunction(pSample, size, flags);
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Sets the shared flag before calling native code. With use_callback false, myCallBack
        /// stays null and null is passed, so WriteFrameCallbackFunction is never wired up and
        /// registered parsers receive nothing through it.
        /// </summary>
        public static void stream_init(bool use_callback)
        {
            if (Inited)
                return;

            Inited = true;
            if (use_callback)
            {
                myCallBack = WriteFrameCallbackFunction;
            }
            stream_init(myCallBack);
        }

        /// <summary>
        /// Alternative initialization that names exported functions of another library instead of
        /// passing a delegate; returns true without doing anything if either initializer has
        /// already run.
        /// </summary>
        public static bool init_retranslator()
        {
            if (Inited)
                return true;

            Inited = true;
            return stream_callbacks_init("AV_SERVER.DLL",
                "_put_frame@20",
                "set_audio_codec",
                "set_video_codec",
                true);
        }

        /// <summary>
        /// Serializes both strings with BinaryWriter, each as a length prefix followed by its UTF-8
        /// bytes; for Login "ab" and Password "c" the buffer is 2,'a','b',1,'c', five bytes in all.
        /// </summary>
        static byte[] LoginPasswordToByteArray(string Login, string Password)
        {
            byte[] bytearray;
            using (MemoryStream mem = new MemoryStream())
            {
                BinaryWriter binwriter = new BinaryWriter(mem);
                binwriter.Write(Login);
                binwriter.Write(Password);

                bytearray = mem.ToArray();
            }
            return bytearray;
        }

        /// <summary>
        /// Returns the native profile index, first starting the library without a callback if
        /// nothing has initialized it.
        /// </summary>
        public static int create_profile(string Login, string Password)
        {
            if (!Inited)
                stream_init(false);
            byte[] buf = LoginPasswordToByteArray(Login, Password);

            return add_profile(buf, buf.Length);
        }

        public static void create_common_profile(string Login, string Password)
        {
            common_profile = create_profile(Login, Password);
        }
        /// <summary>
        /// With no common profile yet, this creates one and treats any index of zero or more as
        /// success; otherwise it rewrites the credentials of the existing index, leaving
        /// common_profile unchanged.
        /// </summary>
        public static bool change_common_profile(string Login, string Password)
        {
            if (common_profile < 0)
            {
                common_profile = create_profile(Login, Password);
                return common_profile >= 0;
            }
            byte[] buf = LoginPasswordToByteArray(Login, Password);
            bool bRes = change_profile(common_profile, buf, buf.Length);
            buf = null;
            return bRes;
        }
        /// <summary>
        /// The common profile wins when it is set; otherwise the profile stored for this ip is
        /// used, and a missing entry makes the dictionary throw, which is turned into false.
        /// </summary>
        public static bool add_user(int ip, int server_inx, byte[] coded_guid, ushort user_id)
        {
            int local_profile = common_profile;
            if (local_profile < 0)
            {
                try
                {
                    local_profile = profiles[ip];
                }
                catch { return false; }
            }
            return add_user(local_profile, ip, server_inx, coded_guid, user_id);
        }
        /// <summary>
        /// Registers or replaces the parser for rt_stream before starting, so the callback can find
        /// it as soon as frames arrive; a null parser leaves any earlier registration in place. The
        /// native start is always called with ip 0.
        /// </summary>
        public static bool stream_start(IBaseParser parser, int server_inx, int rt_stream, string filename)
        {

            if (parser != null)
            {
                lock (parsers)
                {
                    if (parsers.ContainsKey(rt_stream))
                    {
                        parsers[rt_stream] = parser;
                    }
                    else
                    {
                        parsers.Add(rt_stream, parser);
                    }
                }
            }

            return stream_start(0, server_inx, rt_stream, filename);
        }
    }
}
