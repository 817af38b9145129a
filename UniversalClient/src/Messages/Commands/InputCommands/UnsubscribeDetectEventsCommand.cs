/*
 * Turns a stop-detect-events message into unsubscribe calls on a registrator. Each property reads
 * its value from the parameter dictionary whenever it is accessed. DoWork looks up the registrator
 * by IP and driver type. Then, for each of the SignalChanged, Analytics and MotionDetect flags
 * that is set, it calls SubscribeEvents with false and that event type for the camera index.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;

namespace UniversalClient.Messages.Commands.InputCommands
{
  internal class UnsubscribeDetectEventsCommand : InputCommandBase
  {
    public UnsubscribeDetectEventsCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
    {
      Commands = MessageCommands.StopDetectEventsSubscribe;
      CommandType = MessageCommandType.None;
      CommandParams = commandParams;
      Context = context;
    }

    public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

    public IClientContext Context { get; }

    public bool UseStringId => CommandParams.ValueOrDefault("UseStringId", false);
    /// <summary>
    /// When the key is absent, ValueOrDefault supplies -1 as the camera index and false for
    /// UseStringId.
    /// </summary>
    public int CameraIndex => CommandParams.ValueOrDefault("CameraIndex", -1);
    public string CameraId => CommandParams.ValueOrDefault<string>("CameraId");
    /// <summary>
    /// These properties read the parameter through the dictionary indexer instead of
    /// ValueOrDefault, so no default is supplied here.
    /// </summary>
    public string RegistratorIP => (CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]));
    public string Login => (CommandsHelper.GetParamValue<string>(CommandParams["Login"]));
    public string Password => (CommandsHelper.GetParamValue<string>(CommandParams["Password"]));
    public bool Analytics => (CommandsHelper.GetParamValue<bool>(CommandParams["Analytics"]));
    public bool MotionDetect => (CommandsHelper.GetParamValue<bool>(CommandParams["MotionDetect"]));
    public bool SignalChanged => (CommandsHelper.GetParamValue<bool>(CommandParams["SignalChanged"]));
    public DriverType DriverType => (CommandsHelper.GetParamValue<DriverType>(CommandParams["Driver"]));

    /// <summary>
    /// If no registrator is found for the IP and driver, nothing is sent. Otherwise the three flags
    /// act independently, so zero to three unsubscribe calls are made, in the order signal change,
    /// analytics, then motion detection.
    /// </summary>
    public override void DoWork(Guid guid, uint id)
    {
      var registrator = Context.DriversProvider.GetRegistrator(RegistratorIP, DriverType);
      if (registrator == null)
        return;

      if (SignalChanged && registrator != null)
        registrator.SubscribeEvents(CameraIndex, false, SubscribeType.SignalChanged);

      if (Analytics && registrator != null)
        registrator.SubscribeEvents(CameraIndex, false, SubscribeType.Analytics);

      if (MotionDetect && registrator != null)
        registrator.SubscribeEvents(CameraIndex, false, SubscribeType.MotionDetect);
    }
  }
}
