/*
 * Maps a command name to a new input-command object, passing each one the command's parameter
 * dictionary and the client context. The name is turned into a MessageCommands value with
 * Enum.Parse, which is case-sensitive and has no ignore-case flag. A name that is not a member
 * makes Enum.Parse throw before the switch runs, and a null name throws ArgumentNullException.
 * Values with no case fall to the default branch, which throws a plain Exception. The result is
 * typed object, so the caller has to cast or inspect it to use the command.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using UniversalClient.Messages.Commands.InputCommands;

namespace UniversalClient.Messages.Commands.Helpers
{
    internal static class CommandsHelperLocal
    {
        /// <summary>
        /// Получить входящую команду по ее имени
        /// </summary>
        /// <param name="commandName">Имя команды</param>
        /// <param name="commandParams">Набор параметров команды</param>
        /// <param name="clientContext">Контекст клиента</param>
        /// <returns>Входящую команду</returns>
        public static object GetInputCommand(string commandName, CommandParamsDictionary<string, object> commandParams, IClientContext clientContext)
        {
            // Example: "Connect" parses to MessageCommands.Connect and yields a ConnectCommand,
            // while "connect" fails here because the parse is case-sensitive. A numeric string is
            // also accepted by Enum.Parse, even when no member has that value.
            switch ((MessageCommands)Enum.Parse(typeof(MessageCommands), commandName))
            {
                case MessageCommands.Viewvideo:
                    return new ViewWindowVideoCommand(commandParams, clientContext);
                case MessageCommands.Viewarchivevideo:
                    return new ViewWindowArhiveVideoCommand(commandParams, clientContext);
                case MessageCommands.Gotopreset:
                    return new GoToPresetPTZControlCommand(commandParams, clientContext);
                case MessageCommands.Connect:
                    return new ConnectCommand(commandParams, clientContext);
                case MessageCommands.Subscribedetectedevents:
                    return new SubscribeDetectEventsCommand(commandParams, clientContext);
                case MessageCommands.Unsubscribedetectevents:
                    return new UnsubscribeDetectEventsCommand(commandParams, clientContext);
                case MessageCommands.Reconnected:
                    return new NotImplementedException();
                case MessageCommands.Getserverdatetime:
                    return new GetServerDateTimeCommand(commandParams, clientContext);
                // ExitDriverCommand is the only command here built from the parameter dictionary
                // alone, without the client context.
                case MessageCommands.Exitdriver:
                    return new ExitDriverCommand(commandParams);
                case MessageCommands.Writearchiveonoff:
                    return new OnOfWriteArhiveCommand(commandParams, clientContext);
                case MessageCommands.Setlocaldatetime:
                    return new SetDateTimeCommand(commandParams, clientContext);
                case MessageCommands.Closevideocommit:
                    return new CloseViewWindowVideoCommand(commandParams, clientContext);
                case MessageCommands.Closevideoarchivecommit:
                    return new CloseViewWindowArhiveVideoCommand(commandParams, clientContext);
                case MessageCommands.Showvideowindow:
                    return new ShowVideoWindowCommand(commandParams, clientContext);
                case MessageCommands.Hidevideowindow:
                    return new HideVideoWindowCommand(commandParams, clientContext);
                case MessageCommands.Setarchivevideodatetime:
                    return new SetArchiveVideoDateTimeCommand(commandParams, clientContext);
                case MessageCommands.Setwindowstopmost:
                    return new SetWindowsTopMostCommand(commandParams, clientContext);
                case MessageCommands.Setaspectratio:
                    return new SetAspectRatioCommand(commandParams, clientContext);
                case MessageCommands.Addchannels:
                    return new NotImplementedException();
                case MessageCommands.Disconnectchannel:
                    return new DisconnectCommand(commandParams, clientContext);
                case MessageCommands.Changepolyscreenparams:
                    return new ApplyPolyscreenSettingsCommand(commandParams, clientContext);
                // This member's name is upper case with underscores, so the incoming command name
                // must be spelled exactly that way to reach this case.
                case MessageCommands.EXECUTE_USER_ACTION:
                    return new ExecuteUserActionCommand(commandParams, clientContext);
                case MessageCommands.Createrealtimesession:
                    return new CreateRtpProfileCommand(commandParams, clientContext);
                case MessageCommands.Setarchiveperiods:
                    return new SetArchiveIntervalsCommand(commandParams, clientContext);
                case MessageCommands.Restartvideo:
                    return new RestartVideoCommand(commandParams, clientContext);
                case MessageCommands.Getregistratorinfo:
                    return new GetRegistratorInfoCommand(commandParams, clientContext);
                case MessageCommands.Restartarchivevideo:
                    return new RestartArchiveVideoCommand(commandParams, clientContext);
                case MessageCommands.Showalldriverwindows:
                    return new ShowDriverWindowsCommand(commandParams, clientContext);
                case MessageCommands.Checkconnectionstate:
                    return new CheckConnectionStateCommand(commandParams, clientContext);
                case MessageCommands.Closealldriverwindows:
                    return new CloseAllDriverWindowsCommand(commandParams, clientContext);
                case MessageCommands.Executeptz:
                    return new ExecutePtzCommand(commandParams, clientContext);
                case MessageCommands.Closeptzsession:
                    return  new ClosePtzSessionCommand(commandParams, clientContext);
                case MessageCommands.Setsignallostwindow:
                    return new SetSignalLostWindowCommand(commandParams, clientContext);
                // Reached when the parsed value has no case above, for example a numeric string
                // that matches no member or a member not listed in this switch.
                default:
                    throw new Exception("Неизвестный тип команды!");
            }

        }
    }
}
