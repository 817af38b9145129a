/*
 * Replaces the polyscreen layout with one loaded from a settings file, as a Self command that
 * sends no reply. The constructor stores the parameter dictionary and the client context. Each
 * property reads its parameter from that dictionary every time it is accessed, so no value is
 * cached. DoWork uses only SettingsFile: it loads the layout with PolyscreenSettingsEx.Load and
 * hands it to the context's Polyscreen. Any exception is written to the log and goes no further.
 */
using System;
using Universal.Common;
using Universal.Common.Base;
using Universal.Common.Messages.Commands;
using UniversalClient.NewDriver;

namespace UniversalClient.Messages.Commands.InputCommands
{
    internal class ApplyPolyscreenSettingsCommand : Universal.Common.Messages.Commands.InputCommandBase
    {
        public ApplyPolyscreenSettingsCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
        {
            Commands = MessageCommands.ApplyPolyscreenSettings;
            CommandType = MessageCommandType.Self;
            CommandParams = commandParams;
            Context = context;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public IClientContext Context { get; }

        public int Rows
        {
            // The indexer has no fallback value, unlike SettingsFile below; GetParamValue converts
            // the stored object to the property type on every read.
            get { return CommandParams[CommandConst.Rows].GetParamValue<int>(); }
        }

        public int Columns
        {
            get { return CommandParams[CommandConst.Columns].GetParamValue<int>(); }
        }

        public byte MonitorNumber
        {
            get { return CommandParams[CommandConst.MonitorNumber].GetParamValue<byte>(); }
        }

        public int Vertical
        {
            get { return CommandParams[CommandConst.Vertical].GetParamValue<int>(); }
        }

        public int Horizontal
        {
            get { return CommandParams[CommandConst.Horizontal].GetParamValue<int>(); }
        }

        public double WindPercent
        {
            get { return CommandParams[CommandConst.WindPercent].GetParamValue<double>(); }
        }

        public bool AutoArrangeEnabled
        {
            get { return CommandParams[CommandConst.AutoArrangeEnabled].GetParamValue<bool>(); }
        }

        public int TimeLimit
        {
            get { return CommandParams[CommandConst.TimeLimit].GetParamValue<int>(); }
        }

        public bool OnTop
        {
            get { return CommandParams[CommandConst.OnTop].GetParamValue<bool>(); }
        }

        public bool AspectRatio
        {
            get { return CommandParams[CommandConst.AspectRatio].GetParamValue<bool>(); }
        }

        public int ScreenNumberMaximized
        {
            get { return CommandParams[CommandConst.ScreenNumberMaximized].GetParamValue<int>(); }
        }

        public string SettingsFile
        {
            // Falls back to CommonConst.SplSrcFilePath when the parameter is absent, so a command
            // with no file path loads the default settings file.
            get { return CommandParams.ValueOrDefault(CommandConst.SettingsFile, CommonConst.SplSrcFilePath); }
        }

        public override void DoWork(Guid guid, uint id)
        {
            try
            {
                // Load runs before SetPolyscreen, so if loading throws, SetPolyscreen is never
                // called and the current layout stays as it was.
                Context.Polyscreen.SetPolyscreen(PolyscreenSettingsEx.Load(SettingsFile));
            }
            catch (Exception ex)
            {
                // Message, stack trace and inner exception go on separate lines; the exception is
                // swallowed, so the sender gets no sign that the layout was not applied.
                Implements.Logger.WriteEntry($"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}");
            }
        }
    }
}
