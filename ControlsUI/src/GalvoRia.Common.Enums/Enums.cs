using System.ComponentModel;

namespace GalvoRia.Common.Enums
{
    /// <summary>
    /// Joins two trigger conditions; the member name is what the condition text holds.
    /// </summary>
    public enum Conditions
    {
        [Description("И")]
        AND,
        [Description("ИЛИ")]
        OR
    }

    /// <summary>
    /// Whether a condition or action concerns the recognition system or a device's pins.
    /// </summary>
    public enum ConditionPurposeType
    {
        [Description("Система")]
        System,
        [Description("Устройство")]
        Hardware
    }

    public enum SystemPurposeEvent
    {
        [Description("Распознавание номера")]
        RecognizeNumber
    }

    /// <summary>
    /// What a RecognizeNumber condition checks; CurentRecognizeTokenType takes a
    /// CurentRecognizeTokenTypeValue, MoveDirection a MoveDirectionValue and the others a BoolValue.
    /// </summary>
    public enum SystemPurposeName
    {
        [Description("Тип номера")]
        CurentRecognizeTokenType,
        [Description("Номер сомнительный")]
        IsDoubtfulToken,
        [Description("Направление движения верное")]
        IsSuccessMoveDirection,
        [Description("Номер достоверный")]
        IsTrustToken,
        [Description("Направление движения")]
        MoveDirection
    }

    public enum CurentRecognizeTokenTypeValue
    {
        [Description("Известный")]
        KnownToken,
        [Description("Неизвестный")]
        UnknownToken
    }

    public enum MoveDirectionValue
    {
        [Description("Сверху вниз")]
        FromAboveInBottom,
        [Description("Снизу вверх")]
        FromBelowUp,
        [Description("Неизвестно")]
        Unknown
    }

    public enum BoolValue
    {
        [Description("Нет")]
        @false,
        [Description("Да")]
        @true
    }

    /// <summary>
    /// The pin state a hardware condition waits for.
    /// </summary>
    public enum HardwarePurposeValue
    {
        [Description("Выключен")]
        @false,
        [Description("Включен")]
        @true
    }

    /// <summary>
    /// The pin state a hardware action sets.
    /// </summary>
    public enum HardwareActionValue
    {
        [Description("Выключить")]
        @false,
        [Description("Включить")]
        @true
    }

    /// <summary>
    /// The member name is the prefix of the pin in the text form, e.g. "InPin3".
    /// </summary>
    public enum HardwarePinType
    {
        [Description("Вход")]
        InPin,
        [Description("Выход")]
        OutPin
    }

    public enum SystemActionType
    {
        [Description("Пауза 1 секунда")]
        DelayOneSecond,
        [Description("Отправить распознанный номер")]
        SendRecognizeNumber
    }
}
