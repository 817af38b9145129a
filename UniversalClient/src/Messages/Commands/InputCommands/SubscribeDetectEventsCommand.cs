/*
 * Turns on event subscriptions for one camera on a registrator. It looks up the registrator by IP
 * and driver. For each of the SignalChanged, Analytics and MotionDetect flags that is true, it
 * calls SubscribeEvents with the camera index, true and the matching SubscribeType. Nothing is
 * sent back, and with no try/catch any exception reaches the caller.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;

namespace UniversalClient.Messages.Commands.InputCommands
{
  internal class SubscribeDetectEventsCommand : InputCommandBase
  {
    public SubscribeDetectEventsCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
    {
      Commands = MessageCommands.SubscribeDetectEvent;
      CommandType = MessageCommandType.Request;
      CommandParams = commandParams;
      Context = context;
    }

    public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

    public IClientContext Context { get; }
    public bool UseStringId => CommandParams.ValueOrDefault("UseStringId", false);

    /// <summary>
    /// CameraIndex defaults to -1 when absent and is passed to SubscribeEvents as given.
    /// </summary>
    public int CameraIndex => CommandParams.ValueOrDefault("CameraIndex", -1);
    public string CameraId => CommandParams.ValueOrDefault<string>("CameraId");

    public string RegistratorIP => CommandParams["RegistratorIP"].GetParamValue<string>();

    public string Login => CommandParams["Login"].GetParamValue<string>();

    public string Password => CommandParams["Password"].GetParamValue<string>();
    public bool Analytics => CommandParams["Analytics"].GetParamValue<bool>();
    public bool MotionDetect => CommandParams["MotionDetect"].GetParamValue<bool>();
    public bool SignalChanged => CommandParams["SignalChanged"].GetParamValue<bool>();
    public DriverType DriverType => CommandParams["Driver"].GetParamValue<DriverType>();

    public override void DoWork(Guid guid, uint id)
    {
      // When no registrator is found for this IP and driver, the call ends with no subscription
      // and no reply.
      var registrator = Context.DriversProvider.GetRegistrator(RegistratorIP, DriverType);
      if (registrator == null)
        return;

      // The flags are independent and checked in a fixed order: with SignalChanged and
      // MotionDetect true and Analytics false, two calls are made, SignalChanged first, then
      // MotionDetector.
      if (SignalChanged && registrator != null)
        registrator.SubscribeEvents(CameraIndex, true, SubscribeType.SignalChanged);
      if (Analytics && registrator != null)
        registrator.SubscribeEvents(CameraIndex, true, SubscribeType.AnalyticEvents);
      if (MotionDetect && registrator != null)
        registrator.SubscribeEvents(CameraIndex, true, SubscribeType.MotionDetector);
    }
  }
}
