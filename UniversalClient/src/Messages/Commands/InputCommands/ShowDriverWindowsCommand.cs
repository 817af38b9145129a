/*
 * Shows or hides the video windows of every loaded driver in one pass. DoWork walks all driver
 * entities from the drivers provider. Server-type drivers pass Visible to each recorder's
 * ShowCameras; other drivers are treated as camera-type, and each camera's live and archive
 * windows are shown or hidden. Each driver is handled in its own try, so a failing driver is
 * logged and the rest are still processed. The outer try logs a failure of the enumeration itself,
 * and no reply is sent.
 */
using System;
using Universal.BaseTypes;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;

namespace UniversalClient.Messages.Commands.InputCommands
{
    internal class ShowDriverWindowsCommand : Universal.Common.Messages.Commands.InputCommandBase
    {
        public ShowDriverWindowsCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
        {
            Commands = MessageCommands.ShowDriverWindows;
            CommandType = MessageCommandType.Self;
            CommandParams = commandParams;
            Context = context;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public IClientContext Context { get; }

        public bool Visible
        {
            get { return CommandParams[CommandConst.Visible].GetParamValue<bool>(); }
        }

        public DriverType DriverType
        {
            get { return CommandParams[CommandConst.Driver].GetParamValue<DriverType>(); }
        }

        public override void DoWork(Guid guid, uint id)
        {
            try
            {
                foreach (var driver in Context.DriversProvider.DriverEntities)
                {
                    try
                    {
                        if (driver is IDriverEntityServerType)
                        {
                            foreach (IRegistrator item in (driver as IDriverEntityServerType).Registrators.GetValues())
                            {
                                item.ShowCameras(Visible);
                            }
                        }
                        else
                        {
                            // For a driver of neither kind the cast gives null and the loop
                            // throws; the inner catch logs it and moves on to the next driver.
                            foreach (ICamera item in (driver as IDriverEntityCamType).Camers.GetValues())
                            {
                                // Hiding reverses the order used for showing: Live then Archive
                                // when showing, Archive then Live when hiding.
                                if (Visible)
                                {
                                    // The ?. operator skips null entries in the camera collection
                                    // without throwing.
                                    item?.ShowWindow(WindowType.Live);
                                    item?.ShowWindow(WindowType.Archive);

                                }
                                else
                                {
                                    item?.HideWindow(WindowType.Archive);
                                    item?.HideWindow(WindowType.Live);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from a single driver are logged through Context.Logger, while the
                        // outer catch uses the static Implements.Logger.
                        Context.Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException);
                    }
                }
            }
            catch (Exception ex)
            {
                Implements.Logger.WriteEntry($"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}");
            }
        }
    }
}
