/*
 * Eight video settings packed with Pack = 1 in declaration order: four ints, then four ushorts.
 * That gives 16 + 8 = 24 bytes with no padding, so reordering or retyping a field changes the
 * native layout. Each field serializes as an XML attribute.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Universal.Common.Base {    
    [Serializable]
    [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1 )]
    public struct video_parameters {
        [XmlAttribute]
        public int video_codec_id;
        [XmlAttribute]
        public int video_param_size;
        [XmlAttribute]
        public int frame_rate;        
        [XmlAttribute]
        public int pix_fmt;
        [XmlAttribute]
        public ushort color_range;
        [XmlAttribute]
        public ushort gop_size;
        [XmlAttribute]
        public ushort width;
        [XmlAttribute]
        public ushort height;

    }
}
