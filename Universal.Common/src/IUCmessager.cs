using System;
using System.Collections.Generic;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common.Messages;
using Universal.Common.Messages.Commands;

namespace Universal.Common
{
    /// <summary>
    /// Interface of messages manager
    /// </summary>
    public interface IUCmessager: IDisposable
    {
        /// <summary>
        /// Initilize messager
        /// </summary>
        /// <param name="isDriverHost">driver host mode</param>
        /// <param name="driversEntities">available driver entities</param>
        void Init(bool isDriverHost, IEnumerable<IDriverEntity> driversEntities);

        /// <summary>
        /// Message sender
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="driverType">driver type</param>
        void SendMessage(OutputMessage message, DriverType driverType);

        /// <summary>
        /// SendCommand
        /// </summary>
        /// <param name="command">command</param>
        /// <param name="guid">guid</param>
        /// <param name="id">id</param>
        /// <param name="driverType">driver type</param>
        void SendCommand(OutputCommandBase command, Guid guid, uint id, DriverType driverType);

        /// <summary>
        /// SendCommand
        /// </summary>
        /// <param name="command">command</param>
        /// <param name="driverType">driver type</param>
        void SendCommand(OutputCommandBase command, DriverType driverType);

        /// <summary>
         /// Get event receive input message
         /// </summary>
        event InputMessageDelegate InputMessageEvent;

        /// <summary>
        /// Get next message id
        /// </summary>
        uint NextMsgId { get; }

    }
}
