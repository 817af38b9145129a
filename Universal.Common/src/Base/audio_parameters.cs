/*
 * Three int audio settings, packed in declaration order with no padding, so the struct marshals as
 * 12 bytes; each serializes as an XML attribute.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Universal.Common.Base {
     [Serializable]
    [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1 )]
    public struct audio_parameters {
        [XmlAttribute]
        public int audio_codec_id;

        [XmlAttribute]
        public int audio_param_size;

        [XmlAttribute]
        public int audio_sample_rate;
    }
}
