/*
 * Asks the client context to create its RTP profile from a login and a hashed password, at most
 * once per context. Each read of PasswordCrypt encodes the password parameter as UTF-8, hashes it
 * with MD5 and Base64-encodes the hash, so the context never receives the plain text. DoWork
 * checks ProfileCreated first, so a repeated command after a profile exists does nothing. No reply
 * is sent.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;

namespace UniversalClient.Messages.Commands.InputCommands
{
    internal class CreateRtpProfileCommand : Universal.Common.Messages.Commands.InputCommandBase
    {
        public CreateRtpProfileCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
        {
            Commands = MessageCommands.CreateRtpProfile;
            CommandType = MessageCommandType.Input;
            CommandParams = commandParams;
            Context = context;
        }

        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public IClientContext Context { get; }

        public string RegistratorIP
        {
            get { return CommandParams[CommandConst.RegistratorIp].GetParamValue<string>(); }
        }

        public string Login
        {
            get { return CommandParams[CommandConst.Login].GetParamValue<string>(); }
        }

        public string PasswordCrypt
        {
            get
            {
                // An MD5 digest is always 16 bytes, so the result is always a 24-character Base64
                // string ending in "==", whatever the password length.
                byte[] bytes = Encoding.UTF8.GetBytes(CommandParams[CommandConst.Password].GetParamValue<string>());
                return Convert.ToBase64String(MD5.Create().ComputeHash(bytes));
            }
        }

        public DriverType DriverType
        {
            get { return CommandParams[CommandConst.Driver].GetParamValue<DriverType>(); }
        }

        public override void DoWork(Guid guid, uint id)
        {
            // There is no try/catch, so an exception from reading the parameters or from
            // CreateRtpProfile reaches the caller.
            if (!Context.ProfileCreated)
            {
                Context.CreateRtpProfile(Login, PasswordCrypt);
            }
        }
    }
}
