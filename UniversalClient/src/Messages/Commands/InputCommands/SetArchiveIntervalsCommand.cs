/*
 * Hands a list of archive time intervals to one camera for a given window. DoWork finds the camera
 * by string id or index and deserializes ArchiveIntervalsList from XML into a List of
 * ArchiveInterval through XmlHelper. It then calls SetArchiveTimeIntervals on the concrete Camera
 * with the window index. An unknown camera or an absent interval string leaves the camera
 * unchanged, and exceptions are logged.
 */
using System;
using System.Collections.Generic;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Input.Archive;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
    class SetArchiveIntervalsCommand : InputCommandBase
    {
        public SetArchiveIntervalsCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
            : base(MessageCommands.SetArchiveIntervals)
        {
            this.CommandParams = commandParams;
            this.Context = context;
        }

        #region Propeties        
        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }
        public IClientContext Context { get; }
        public string RegistratorIP => CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]);
        public DriverType DriverType => CommandsHelper.GetParamValue<DriverType>(CommandParams["Driver"]);
        /// <summary>
        /// Defaults to -1 when absent; UseStringId defaults to false, which selects this index for
        /// the lookup.
        /// </summary>
        public int CameraIndex => this.CommandParams.ValueOrDefault("CameraIndex", -1);
        /// <summary>
        /// Cast to int in DoWork, so WindowIndex must be present whenever intervals are applied; a
        /// null value throws there and is caught.
        /// </summary>
        public int? WindowIndex => CommandsHelper.GetParamValue<int?>(CommandParams["WindowIndex"]);
        public bool UseStringId => this.CommandParams.ValueOrDefault("UseStringId", false);
        public string CameraId => this.CommandParams.ValueOrDefault<string>("CameraId");
        public string ArchiveIntervalsList => CommandsHelper.GetParamValue<string>(CommandParams["ArchiveIntervalsList"]);

        #endregion

        public override void DoWork(Guid guid, uint id)
        {
            try
            {
                var camera = this.UseStringId
                    ? this.Context.DriversProvider.GetCameraById(this.RegistratorIP, this.CameraId, this.DriverType)
                    : this.Context.DriversProvider.GetCameraByIndex(this.RegistratorIP, this.CameraIndex, this.DriverType);
                var intervals = XmlHelper.DeserializeObject<List<ArchiveInterval>>(ArchiveIntervalsList);
                // The intervals are applied only when a camera was found and the request carried
                // an ArchiveIntervalsList string.
                if (camera != null && ArchiveIntervalsList != null)
                {
                    (camera as Camera).SetArchiveTimeIntervals(intervals, (int)WindowIndex);
                }
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }
    }
}
