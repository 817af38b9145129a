/*
 * Runs a numbered user action on one recorder and can reply with the outcome. The recorder is
 * fetched from the drivers provider by address and driver type, and it is used only if it
 * implements IExecuteUserAction. Unlike the PTZ and window commands, the reply depends on
 * MsgTypeAnswer.Answer rather than TwoWay. The ResponseCommand is marked Input, the same command
 * type as this command.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
    internal class ExecuteUserActionCommand : Universal.Common.Messages.Commands.InputCommandBase
    {
        public ExecuteUserActionCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
        {
            Commands = MessageCommands.ExecuteUserAction;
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

        public DriverType DriverType
        {
            get { return CommandParams[CommandConst.Driver].GetParamValue<DriverType>(); }
        }

        public int? Index
        {
            // The type is nullable, but DoWork reads Index.Value; a null index therefore throws
            // InvalidOperationException inside the try and ends as a logged failure with result
            // false.
            get { return CommandParams[CommandConst.Index].GetParamValue<int?>(); }
        }

        private MsgTypeAnswer? TypeAnswer
        {
            // Private, and read only to decide whether DoWork replies.
            get { return CommandParams.ValueOrDefault<MsgTypeAnswer>(CommandConst.TypeAnswer); }
        }

        /// <summary>
        /// The recorder runs its user action Index; a request that asks for an answer gets
        /// whether it ran.
        /// </summary>
        public override void DoWork(Guid guid, uint id)
        {
            var result = false;
            try
            {
                var registrator = Context.DriversProvider.GetRegistrator(RegistratorIP, DriverType) as IExecuteUserAction;
                // A recorder that is missing or lacks the action interface yields false through
                // the null-conditional chain without throwing.
                result = registrator?.ExecuteAction(Index.Value) ?? false;
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, EventLogEntryType.Error);
            }

            // The reply follows a logged failure as well, so an Answer request gets false whenever
            // anything threw.
            if (TypeAnswer == MsgTypeAnswer.Answer)
                Context?.Messager.SendCommand(new ResponseCommand
                {
                    Result = result,
                    CommandType = MessageCommandType.Input,
                    RegistratorIP = RegistratorIP,
                    TypeAnswer = MsgTypeAnswer.Answer
                }, guid, id, DriverType);
        }
    }
}
