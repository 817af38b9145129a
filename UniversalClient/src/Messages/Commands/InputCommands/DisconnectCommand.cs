/*
 * Unregisters a registrator and releases what the client holds for it. For server-type drivers the
 * registrator is looked up by IP, disposed and removed from the driver's registrator collection.
 * For other drivers every camera with that registrator IP is disposed and removed, then every
 * channel screen whose ChannelIP matches is disposed and removed from the channel service. The
 * outcome ends in res, and the finally block sends a ResponseCommand only when the request asked
 * for an answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
    class DisconnectCommand : InputCommandBase
    {
        public DisconnectCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
            : base(MessageCommands.DISCONNECT)
        {
            this.CommandParams = commandParams;
            this.Context = context;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public IClientContext Context { get; }
        public string RegistratorIP => CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]);
        public DriverType DriverType => CommandsHelper.GetParamValue<DriverType>(CommandParams["Driver"]);
        public MsgTypeAnswer? TypeAnswer => CommandParams.ValueOrDefault<MsgTypeAnswer>("TypeAnswer");

        public override void DoWork(Guid guid, uint id)
        {
            // Stays false unless a branch completes; the early return for a missing driver entity
            // still runs finally, so a requested answer then reports Result false.
            var res = false;
            try
            {
                var driverEntity = this.Context.DriversProvider.GetDriverEntity(DriverType);
                if (driverEntity == null)
                {
                    return;
                }
                if (driverEntity is IDriverEntityServerType)
                {
                    var registrator = (driverEntity as IDriverEntityServerType).Registrators.GetEntity(RegistratorIP);
                    if (registrator != null)
                    {
                        registrator.Dispose();
                        (driverEntity as IDriverEntityServerType).Registrators.Remove(RegistratorIP);
                    }
                    // A registrator that is not registered still counts as success, since there is
                    // nothing left to remove.
                    res = true;
                   
                }
                else
                {
                    //Обработка драйверов с файлами
                    var camTypeEntity = driverEntity as IDriverEntityCamType;
                    // Ordinal comparison, so the registrator IP must match exactly, case included.
                    var cams = camTypeEntity.Camers.GetValues().Where(c => { return string.Compare(c.RegistratorIP, RegistratorIP, StringComparison.Ordinal) == 0; }).ToList();
                    if (cams?.Count > 0)
                    {
                        foreach (var camera in cams)
                        {
                            camera.Dispose();
                            // Cameras are keyed by IP plus camera index through
                            // DriversProvider.GetCamKey, so removal rebuilds that key from the
                            // disposed camera.
                            camTypeEntity.Camers.Remove(DriversProvider.GetCamKey(RegistratorIP, camera.CameraIndex));
                        }
                    }
                    //Закрыть все каналы, в которых целиком присутствует разрегистрируемый регистратор
                    
                    var channels = Context.ChannelService.ChannelsScreens.GetValues().Where(chs => { return (string.Compare(chs.CI.ChannelIP, RegistratorIP, StringComparison.Ordinal) == 0); }).ToList();
                    if (channels?.Count > 0)
                    {
                        // Null entries are skipped; each remaining channel is disposed first and
                        // then removed by its ChannelIndex.
                        foreach (var channel in channels.Where(chs => chs != null))
                        {
                            channel.Dispose();
                            Context.ChannelService.ChannelsScreens.Remove(channel.ChannelIndex);
                        }
                    }
                    res = true;
                }
            }
            catch (Exception e)
            {
                res = false;
                Logger.WriteEntry(e.Message + e.StackTrace + e.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
            finally
            {
                // No reply is sent when TypeAnswer is absent or holds any value other than Answer;
                // the reply is marked as an input command with Answer type.
                if (TypeAnswer != null)
                {
                    if (TypeAnswer == MsgTypeAnswer.Answer)
                    {
                        this.Context.Messager.SendCommand(new ResponseCommand
                        {
                            Result = res,
                            CommandType = MessageCommandType.Input,
                            RegistratorIP = RegistratorIP,
                            TypeAnswer = MsgTypeAnswer.Answer,
                        }, guid, id, DriverType);
                    }
                }
            }
        }
    }
}
