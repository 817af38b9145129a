/*
 * Numbers the events a driver reports, with every value written out so that reordering members
 * keeps the numbers. The values run from 0 to 28 and then 253 to 255, all within one byte's range.
 * An integer from 29 to 252 cast to this enum gives a value with no name.
 */
namespace Universal.Common.Messages.Commands {
    public enum DriverEventTag {
        WriterStart = 0,
        VideoStart = 1,
        VideoFinal = 2,
        VideoDetect = 3,
        VideoAlarm = 4,
        VideoOff = 5,
        VideoOn = 6,
        AudioStart = 7,
        AudioFinal = 8,
        InputOn =9,
        InputOff = 10,
        OutputOn = 11,
        OutputOff = 12,
        ChangeTime = 13,
        SchedulerEvent = 14,
        TamperingDetection = 15,
        FaceDetection = 16,
        AudioDetection = 17,
        PassingDetection = 18,
        EnteringDetection = 19,
        ExitingDetection = 20,
        AppearingDetection = 21,
        DisappearingDetection = 22,
        PacketLostDetection = 23,
        HighDensityDetection = 24,
        Alarm1InputDetection = 25,
        Alarm2InputDetection = 26,
        Alarm3InputDetection = 27,
        Alarm4InputDetection = 28,
        InvalidEvent = 253,
        AbnormalWriterFinal = 254,
        WriterFinal = 255,
    }
}
