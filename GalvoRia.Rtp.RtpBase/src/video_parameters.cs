/*
 * Describes media stream settings: an on-line state enum, byte-packed video and audio parameter
 * structs whose fields serialize as XML attributes, and a wrapper holding one of each.
 * StreamParamHelper builds default instances, filling each size field with sizeof. It also turns
 * parameters into lists of "Name value" strings and formats a stream_parameters value into a
 * multi-line message, calling CodecToString for each codec section. Audio codec id -1 marks absent
 * audio, and any codec id of zero or less is reported as N/A.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;


namespace GalvoRia.Rtp.RtpBase {

    namespace Enums {

        /// <summary>
        /// Unknown is 0, so a zero-initialized field of this enum reads as Unknown.
        /// </summary>
        [Serializable()]
        public enum StreamOnLineState
        {
            Unknown = 0,        // Неизвестное устройсто (Дефолтное значение до первого обновления состояния)
            Disabled = 1,       // Устройство не доступно
            IsOffLine = 2,      // Не доступно нам по сети.
            IsOnLine = 3,	 // Достапно по сети.

        }
    }

    namespace Structs {




        /// <summary>
        /// Sequential layout with Pack = 1 leaves no padding: three ints give 12 bytes, the value
        /// DefaultAudioParameters stores in audio_param_size.
        /// </summary>
        [Serializable()]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct audio_parameters
        {
            [XmlAttribute()]
            public int audio_codec_id;
            [XmlAttribute()]
            public int audio_param_size;   // расширяемость структуры
            [XmlAttribute()]
            public int audio_sample_rate;
        };




        /// <summary>
        /// Packed to 1 byte, the four ints and four ushorts total 24 bytes, which
        /// DefaultVideoParameters writes into video_param_size.
        /// </summary>
        [Serializable()]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct video_parameters
        {
            [XmlAttribute()]
            public int video_codec_id;    // AV_CODEC_ID  https://github.com/FFmpeg/FFmpeg/blob/master/libavcodec/codec_id.h   
            [XmlAttribute()]
            public int video_param_size; //  установите в sizeof(video_parameters);
            [XmlAttribute()]
            public int frame_rate;      // 25
            [XmlAttribute()]
            public int pix_fmt;         //  AV_PIX_FMT     https://github.com/FFmpeg/FFmpeg/blob/master/libavutil/pixfmt.h 
            [XmlAttribute()]
            public ushort color_range;  //  AVColorRange  https://github.com/FFmpeg/FFmpeg/blob/master/libavutil/pixfmt.h, 
            [XmlAttribute()]
            public ushort gop_size;       // 30,
            [XmlAttribute()]
            public ushort width;        // ширина кадра 
            [XmlAttribute()]
            public ushort height;       // высота кадра								
        };



        /// <summary>
        /// Both members are written as child XML elements, and their own fields appear there as
        /// attributes.
        /// </summary>
        [Serializable()]
        public struct stream_parameters
        {
            [XmlElement()]
            public video_parameters video_param;
            [XmlElement()]
            public audio_parameters audio_param;
        };
    }



    //-----------------------------------------------------------------------------
    // StreamParamHelper -- нагар к структурам
    //-----------------------------------------------------------------------------
    //
    public static class StreamParamHelper
    {

        //--------------------------------------------------------------------------- 
        // List<string> VideoParametersToList() - Перевод в список видео-параметров
        //
        public static List<string> VideoParametersToList(Structs.video_parameters video_param)
        {
            // The codec id is always listed; width, height, pix_fmt and color_range are added only
            // when positive, and frame_rate and gop_size are never listed. Example: codec 28,
            // width 1920 and other fields 0 give ["VideoCodecID 28", "Width 1920"].
            List<string> v = new List<string>();
            v.Add("VideoCodecID " + video_param.video_codec_id.ToString());
            if (video_param.width > 0) v.Add("Width " + video_param.width.ToString());
            if (video_param.height > 0) v.Add("Height " + video_param.height.ToString());
            if (video_param.pix_fmt > 0) v.Add("PixFmt " + video_param.pix_fmt.ToString());
            if (video_param.color_range > 0) v.Add("ColorRange " + video_param.color_range.ToString());

            return v;
        }
        //--------------------------------------------------------------------------- 
        // List<string> AudioParametersToList() - Перевод в список аудио-параметров 
        //
        public static List<string> AudioParametersToList(Structs.audio_parameters audio_param)
        {
            List<string> v = new List<string>();
            // Both entries are added even when their values are zero.
            v.Add("AudioCodecID " + audio_param.audio_codec_id.ToString());
            v.Add("AudioSampleRate " + audio_param.audio_sample_rate.ToString());
            return v;
        }


        //--------------------------------------------------------------------------- 
        // Структура по умолчанию
        public static unsafe Structs.video_parameters DefaultVideoParameters()
        {
            // Every field is assigned because a local struct must be fully assigned before it is
            // returned; taking sizeof of this struct is why the method is marked unsafe.
            Structs.video_parameters video_param;
            video_param.video_codec_id = 0;
            video_param.video_param_size = sizeof(Structs.video_parameters);
            video_param.frame_rate = 0;
            video_param.pix_fmt = 0;
            video_param.color_range = 0;
            video_param.gop_size = 0;
            video_param.width = 0;
            video_param.height = 0;

            return video_param;
        }

        //--------------------------------------------------------------------------- 
        public static Structs.video_parameters DefaultAnalogVideoParameters()
        {
            // Only the codec differs from the all-zero default, and the size field stays 24.
            Structs.video_parameters video_param = DefaultVideoParameters();

            video_param.video_codec_id = 28; // H.264

            return video_param;
        }
        //--------------------------------------------------------------------------- 

        // Структура по умолчанию
        public static unsafe Structs.audio_parameters DefaultAudioParameters(bool InputAudio)
        {
            Structs.audio_parameters audio_param;
            audio_param.audio_codec_id = 0;
            audio_param.audio_param_size = sizeof(Structs.audio_parameters);
            audio_param.audio_sample_rate = 0;

            // -1 marks a stream without audio input, while with InputAudio true the codec stays 0;
            // StreamParametersToMessage reports both as N/A.
            if (!InputAudio)
                audio_param.audio_codec_id = -1;

            return audio_param;
        }

        public static Structs.stream_parameters DefaultStreamParameters()
        {
            Structs.stream_parameters sp;

            sp.video_param = DefaultVideoParameters();
            // Passing false means the default stream carries audio codec -1, which is reported as
            // no audio.
            sp.audio_param = DefaultAudioParameters(false);

            return sp;
        }

        public static string CodecToString(int codec_id)
        {
            // The leading newline puts the codec on its own line after the section heading;
            // unmatched ids fall to the default branch, so 99 gives "\nКодек 99".
            string codec_id_name = "\nКодек ";

            switch (codec_id)
            {
                case 8: codec_id_name += "MJPEG"; break;	//  AV_CODEC_ID_MJPEG
                case 13: codec_id_name += "MPEG4"; break;	//  AV_CODEC_ID_MPEG4 
                case 28: codec_id_name += "H.264"; break;	//  AV_CODEC_ID_H264
                case 174: codec_id_name += "H.265(HEVC)"; break; //  AV_CODEC_ID_HEVC
                case 65542: codec_id_name += "PCM_MULAW"; break; // AV_CODEC_ID_PCM_MULAW
                case 65543: codec_id_name += "PCM_ALAW"; break;  // AV_CODEC_ID_PCM_ALAW

                default: codec_id_name += codec_id.ToString(); break;
            }

            return codec_id_name;
        }

        //--------------------------------------------------------------------------- 
        public static string StreamParametersToMessage(Structs.stream_parameters sp)
        {
            string msg_video = "Параметры видео:";
            // Zero and negative ids both print N/A, and in that case the resolution is skipped.
            if (sp.video_param.video_codec_id <= 0)
            {
                msg_video += " N/A";
            }
            else
            {
                msg_video += CodecToString(sp.video_param.video_codec_id);
                // Only width is checked, so width 640 with height 0 prints "640x0".
                if (sp.video_param.width > 0)
                    msg_video += "\nРазрешение " + sp.video_param.width.ToString() + @"x" + sp.video_param.height.ToString();
            }

            // The two newlines leave a blank line between the video and audio sections.
            string msg_audio = "\n\nПараметры аудио:";
            if (sp.audio_param.audio_codec_id <= 0)
            {
                msg_audio += " N/A";
            }
            else
            {
                msg_audio += CodecToString(sp.audio_param.audio_codec_id);

                // The sample rate is printed even when it is 0.
                msg_audio += "\nЧастота " + sp.audio_param.audio_sample_rate.ToString();
            }


            // Example: DefaultStreamParameters output gives "Параметры видео: N/A\n\nПараметры
            // аудио: N/A".
            return msg_video + msg_audio;
        }
    }
}
