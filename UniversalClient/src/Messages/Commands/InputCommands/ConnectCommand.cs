/*
 * Connects the client to a registrator and reports the result back over the messager. DoWork first
 * takes a flag for the registrator IP from the static ConnectFlags list, then resolves the driver
 * for the requested DriverType. Camera-type drivers receive the raw parameters through
 * OnServerConnect and get no reply from here. Other drivers build a DvrConnectInfo, connect and
 * initialize the registrator, and answer with a RegistratorInfoCommand built by
 * SendRegistratorInfo. Failures are logged and answered with an error state, and the flag is freed
 * in finally.
 */
using System;
using System.Linq;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using UniversalClient.Common;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
    class ConnectCommand : InputCommandBase
    {
        public ConnectCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
            : base(MessageCommands.REGISTER_REGISTRATOR)
        {
            this.CommandParams = commandParams;
            this.Context = context;
        }

        /// <summary>
        /// Static, so it is shared by every ConnectCommand instance; flags are taken and freed by
        /// registrator IP.
        /// </summary>
        public static readonly ConnectionFlagList ConnectFlags = new ConnectionFlagList();

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public IClientContext Context { get; }
        public string RegistratorIP => CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]);
        public string Login => CommandsHelper.GetParamValue<string>(CommandParams["Login"]);
        public string Password => CommandsHelper.GetParamValue<string>(CommandParams["Password"]);        
        /// <summary>
        /// Port defaults to 0 when the parameter is absent.
        /// </summary>
        public int Port => this.CommandParams.ValueOrDefault("Port", 0);
        public DriverType DriverType => CommandsHelper.GetParamValue<DriverType>(CommandParams["Driver"]);
        public MsgTypeAnswer? TypeAnswer => CommandParams.ValueOrDefault<MsgTypeAnswer>("TypeAnswer");

        public override void DoWork(Guid guid, uint id)
        {
            // If the flag for this IP cannot be taken the command returns without any reply; this
            // return sits before the try, so finally never frees a flag this call did not take.
            if (!ConnectFlags.TryTakeFlag(RegistratorIP))
            {
                return;
            }
            try
            {
                IDriverEntity drv = Context.DriversProvider.GetDriverEntity(DriverType);
                if (drv == null)
                {                    
                    // Throwing here lands in the catch below, so a driver that is not loaded is
                    // reported to the caller as ConnectionState.Error.
                    throw new InvalidOperationException($"Драйвер {DriverType} не был загружен клиентом");
                }
                if (drv is IDriverEntityCamType)
                {
                    (drv as IDriverEntityCamType).OnServerConnect(CommandParams);
                }
                else
                {
                    var connInfo = new DvrConnectInfo
                    {
                        DriverType = DriverType,
                        Port = Port,
                        Ip = RegistratorIP,
                        Login = Login,
                        Password = Password,
                    };

                    IRegistrator registrator;
                    var connected = Context.DriversProvider.ConnectRegistrator(connInfo, out registrator);

                    if (connected)
                    {
                        // Initialize runs only after a successful connection, but the info is sent
                        // either way, with the connected flag telling the receiver which case
                        // occurred.
                        registrator.Initialize();      
                    }

                    SendRegistratorInfo(guid, id, registrator?.GetCamerasInfo(false), connected, registrator.State, DateTime.Now, DriverType);     
                }
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + e.StackTrace + e.InnerException, System.Diagnostics.EventLogEntryType.Error);
                // The error reply carries a one-element camera array, so CameraCount is 1,
                // Connected is false and State is Error.
                SendRegistratorInfo(guid, id, new CamInfo[1], false, ConnectionState.Error, DateTime.Now, DriverType);  
            }
            finally
            {
                ConnectFlags.FreeFlag(RegistratorIP);
            }
        }

        private void SendRegistratorInfo(Guid guid, uint id, CamInfo[] channelsInfo, bool connected,
                                         ConnectionState state, DateTime time, DriverType driverType)
        {
            var context = this.Context;
            // Without a context there is no messager, so nothing is sent.
            if (context == null)
            {
                return;
            }
            var messager = context.Messager;
            // TypeAnswer is passed through when the request held one and becomes NoAnswer
            // otherwise; CameraInfoList carries the camera array serialized to XML.
            var command = new RegistratorInfoCommand
                {
                    CameraCount = channelsInfo.Count(),
                    CameraInfoList = XmlHelper.SerializeObject(channelsInfo),
                    RegistratorIP = this.RegistratorIP,
                    ServerTime = time,
                    State = state,
                    Connected = connected,
                    TimeStamp = DateTime.Now,
                    TypeAnswer = this.TypeAnswer.HasValue == false ? MsgTypeAnswer.NoAnswer : (MsgTypeAnswer)this.TypeAnswer,
                };
            
            messager.SendCommand(command, guid, id, driverType);          
        }
    }
}
