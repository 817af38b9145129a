/*
 * Declares the enumerations used to describe a channel's recording setup: an on/off work state,
 * which stream is written, and the recording mode, each value carrying display text through
 * DescriptionAttribute. A separate extended state set, numbered from zero, describes finer
 * recording states.
 */
using System;
using System.ComponentModel;

namespace GalvoRia.Archive.BaseTypes.Enums
{
    [Serializable]
    public enum WorkState
    {
        /// <summary>
        /// Members take 0, 1 and 2 in order. WriterParameters writes them as uint, so reordering
        /// them changes the serialized numbers.
        /// </summary>
        [Description("Включено")]
        On,
        [Description("Выключено")]
        Off,
        /// <summary>
        /// No valid answer was had from the server.
        /// </summary>
        WorkingBrokenWrongState
    }

    [Serializable]
    public enum WriteStream
    {
        [Description("Запись основного потока")]
        MainStream,
        [Description("Запись субпотока")]
        SubStream,
        [Description("Запись основного потока после события")]
        MainStreamOnEvent,
    }

    [Serializable]
    public enum ChanelWorkMode
    {
        [Description("Постоянная запись")]
        ConstantRecord, //записть в архив постоянно
        [Description("Запись по событию детектора")]
        RecordOnEvent,
        [Description("Запись по внешнему событию")]
        RecordOnExternalEvent,
        [Description("Запись по событию детектора и по внешнему событию")]
        RecordOnEvents
    }


    public enum ExtendedWorkState
    {
        /// <summary>
        /// Pinned at 0, so the following members take 1 through 5 in declaration order.
        /// </summary>
        OldServerRecordOn = 0,
        RecordOff,        
        ConstantRecordOn,
        RecordOnEventReady,
        RecordOnEventOn,
        /// <summary>
        /// No state is known for the channel.
        /// </summary>
        WorkingBrokenWrongMeasurements
    }
}
