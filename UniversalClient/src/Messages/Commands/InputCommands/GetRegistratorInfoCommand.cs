/*
 * Builds a RegistratorInfoCommand for one recorder: its connection state, whether it is reachable,
 * its server clock and its cameras serialized to XML. A recorder the drivers provider already
 * holds is only asked IsAvailable. An unknown address gets a temporary recorder, which is built
 * from the request's port, login and password, connected with Connect and disposed in the finally
 * block. The locals start as no cameras, not connected and State Error, and these are what the
 * reply carries when the lookup or the connection fails.
 */
using System;
using System.Diagnostics;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
    internal class GetRegistratorInfoCommand : Universal.Common.Messages.Commands.InputCommandBase
    {
        public GetRegistratorInfoCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
        {
            Commands = MessageCommands.GetRegistratorInfo;
            CommandType = MessageCommandType.Input;
            CommandParams = commandParams;
            Context = context;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public IClientContext Context { get; }

        public string RegistratorIP
        {
            get { return CommandParams[CommandConst.RegistratorIp].GetParamValue<string>(); }
        }

        public string Login
        {
            get { return CommandParams[CommandConst.Login].GetParamValue<string>(); }
        }

        public string Password
        {
            get { return CommandParams[CommandConst.Password].GetParamValue<string>(); }
        }

        public int? Port
        {
            get { return CommandParams[CommandConst.Port].GetParamValue<int?>(); }
        }

        public MsgTypeAnswer? TypeAnswer
        {
            get { return CommandParams.ValueOrDefault<MsgTypeAnswer>(CommandConst.TypeAnswer); }
        }

        public DriverType DriverType
        {
            get { return CommandParams[CommandConst.Driver].GetParamValue<DriverType>(); }
        }

        /// <summary>
        /// Answers with the recorder's state, clock and the cameras its server lists now. A
        /// recorder the client holds answers for itself; any other is connected with the
        /// request's credentials for this answer only. A failure answers State Error with no
        /// cameras.
        /// </summary>
        public override void DoWork(Guid guid, uint id)
        {
            // Starting with an empty array lets the reply serialize a list and report CameraCount
            // 0 after any failure.
            CamInfo[] cameras = new CamInfo[0];
            var connected = false;
            // Stays Error unless the recorder's own State is reached, so a throw before that point
            // reports Error.
            var state = ConnectionState.Error;
            DateTime? serverTime = null;
            try
            {
                var registrator = Context.DriversProvider.GetRegistrator(RegistratorIP, DriverType);
                var probe = registrator == null;
                // Only a server-type driver entity can create a recorder; the explicit cast throws
                // for any other kind and the outer catch logs it. A missing port becomes 0.
                if (probe)
                    registrator = ((IDriverEntityServerType)Context.DriversProvider.GetDriverEntity(DriverType)).CreateRegistrator(new DvrConnectInfo
                    {
                        DriverType = DriverType,
                        Ip = RegistratorIP,
                        Port = Port ?? 0,
                        Login = Login,
                        Password = Password
                    });
                try
                {
                    // A new temporary recorder has to Connect first, while a held recorder keeps
                    // its existing connection and is only queried.
                    connected = probe ? registrator.Connect() : registrator.IsAvailable();
                    if (connected)
                    {
                        // Cameras and clock are read only when connected; otherwise the empty list
                        // and a null clock go out.
                        cameras = registrator.GetCamerasInfo(true);
                        serverTime = registrator.DateTime;
                    }
                    // State is read whether or not the recorder connected, so an unreachable
                    // recorder reports its own state rather than Error.
                    state = registrator.State;
                }
                finally
                {
                    // Disposal runs in finally, so the temporary recorder is released even when
                    // GetCamerasInfo or DateTime throws; the provider's own recorder is not
                    // disposed here.
                    if (probe)
                        registrator.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, EventLogEntryType.Error);
            }

            // The reply is sent outside the try, so it goes out even after a logged failure; a
            // missing answer type falls back to NoAnswer.
            Context?.Messager.SendCommand(new RegistratorInfoCommand
            {
                CameraCount = cameras.Length,
                CameraInfoList = XmlHelper.SerializeObject(cameras),
                RegistratorIP = RegistratorIP,
                ServerTime = serverTime,
                State = state,
                Connected = connected,
                Driver = DriverType,
                TimeStamp = DateTime.Now,
                TypeAnswer = TypeAnswer ?? MsgTypeAnswer.NoAnswer
            }, guid, id, DriverType);
        }
    }
}
