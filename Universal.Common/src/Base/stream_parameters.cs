/*
 * Pairs the video and audio parameter structs, and XML writes each of them as a child element.
 */
using System;
using System.Xml.Serialization;

namespace Universal.Common.Base {
    [Serializable]
    public struct stream_parameters {
        [XmlElement]
        public video_parameters video_param;
        [XmlElement]
        public audio_parameters audio_param;

    }
}
