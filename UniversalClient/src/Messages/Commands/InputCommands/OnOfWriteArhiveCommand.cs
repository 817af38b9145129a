/*
 * Switches archive recording on or off for one camera and can report the outcome. The camera is
 * looked up by string id or numeric index, and SetArchiveState is called only when it is a Camera.
 * After that call, a ResponseCommand is sent only if TypeAnswer asks for Response. On an exception
 * the failure is logged and a ResponseCommand with Result false is sent, whatever TypeAnswer
 * holds.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
  internal class OnOfWriteArhiveCommand : InputCommandBase
  {
    public OnOfWriteArhiveCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
    {
      Commands = MessageCommands.ArchiveOnOff;
      CommandType = MessageCommandType.Request;
      CommandParams = commandParams;
      Context = context;
    }

    public int CameraIndex => CommandParams.ValueOrDefault("CameraIndex", -1);

    public string CameraId => CommandParams.ValueOrDefault<string>("CameraId");

    public bool UseStringId => CommandParams.ValueOrDefault("UseStringId", false);

    public CodecType Codec => (CodecType) CommandParams.ValueOrDefault("Codec", (int) CodecType.H265);
    public string RegistratorIP => CommandParams["RegistratorIP"].GetParamValue<string>();
    public bool IsOn => CommandParams["IsOn"].GetParamValue<bool>();

    /// <summary>
    /// A missing TypeAnswer becomes the enum member whose numeric value is 0, and that value
    /// decides whether a reply is sent after the call.
    /// </summary>
    public MsgTypeAnswer TypeAnswer => (MsgTypeAnswer) CommandParams.ValueOrDefault("TypeAnswer", 0);

    public DriverType DriverType => CommandParams["Driver"].GetParamValue<DriverType>();
    public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

    public IClientContext Context { get; }

    public override void DoWork(Guid guid, uint id)
    {
      try
      {
        var camera = UseStringId
          ? Context.DriversProvider.GetCameraById(RegistratorIP, CameraId, DriverType)
          : Context.DriversProvider.GetCameraByIndex(RegistratorIP, CameraIndex, DriverType);

        // A null camera, or one that is not a Camera, leaves the nullable bool null, and
        // GetValueOrDefault turns that into false, so such a camera is reported as false instead
        // of throwing.
        var result = ((camera as Camera)?.SetArchiveState(IsOn)).GetValueOrDefault();
        if (TypeAnswer == MsgTypeAnswer.Response)
          Context.Messager.SendCommand(new ResponseCommand
          {
            Result = result,
            CommandType = MessageCommandType.Command,
            RegistratorIP = RegistratorIP,
            TypeAnswer = MsgTypeAnswer.Response
          }, guid, id, DriverType);
      }
      catch (Exception e)
      {
        Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, System.Diagnostics.EventLogEntryType.Error);
        // This failure reply echoes the requested TypeAnswer, whereas the success reply always
        // sets it to Response.
        Context.Messager.SendCommand(new ResponseCommand
        {
          Result = false,
          CommandType = MessageCommandType.Command,
          RegistratorIP = RegistratorIP,
          TypeAnswer = TypeAnswer
        }, guid, id, DriverType);
      }
    }
  }
}
