/*
 * Defines the request and reply commands exchanged with the control's service. Each class hands
 * its command identifier and a completion callback to the Command base. Commands that send
 * arguments write them in WriteRequestArguments, each value followed by endOfString. Commands that
 * expect a reply declare how many string arguments it carries in ReplyArgumentCount and unpack
 * them in the ReplyArguments setter into read-only properties. Every setter rejects an array whose
 * length differs from the declared count before it reads any element, and commands overriding
 * neither member, such as Logout or Terminate, carry only their identifier.
 */
namespace Obtanix.VxService.Commands
{
    using System;

    internal class GetAppStatus : Command
    {
        public GetAppStatus(Action<Command> finished)
            : base(VxCommandId.GetAppStatus, finished)
        {
        }
        /// <summary>
        /// True only for State.Running, so Initializing, Decrypting or any other state reads as not
        /// running.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return ApplicationState == State.Running;
            }
        }
        public State ApplicationState
        {
            get;
            private set;
        }
        public string ApplicationName
        {
            get;
            private set;
        }
        public string StatusMessage
        {
            get;
            private set;
        }
        protected override int ReplyArgumentCount
        {
            get { return 3; }
        }
        /// <summary>
        /// Expects exactly three arguments in the order name, state, message. Enum.Parse accepts
        /// either a member name such as "Running" or its number such as "9". A number with no
        /// matching member becomes an unnamed State value instead of failing, while an unknown name
        /// throws ArgumentException.
        /// </summary>
        protected override string[] ReplyArguments
        {
            set
            {
                if (value.Length != ReplyArgumentCount)
                    throw new ArgumentException("GetAppStatus: missing reply argument.");

                ApplicationName = value[0];
                ApplicationState = (State)Enum.Parse(typeof(State), value[1]);
                StatusMessage = value[2];
            }
        }

        /// <summary>
        /// The values are fixed and not contiguous, and a numeric state text in a reply maps onto
        /// these exact numbers, so renumbering a member changes how replies parse.
        /// </summary>
        public enum State
        {
            Unavailable = 0,
            Available = 1,
            None = 2,
            NoState = 7,
            Initializing = 8,
            Running = 9,
            Stopped = 10,
            Stopping = 17,
            Inactive = 18,
            Decrypting = 19
        };
    }
}
namespace Obtanix.VxService.Commands
{
    using System;
    using System.IO;

    internal class GetConnectionResponse : Command
    {
        const char ReplyDelimiter = ':';
        public GetConnectionResponse(Action<Command> finished)
            : base(VxCommandId.GetConnectionResponse, finished)
        {
        }
        public string Command
        {
            get;
            private set;
        }
        public string ControlName
        {
            get;
            private set;
        }
        public string IpAddress
        {
            get;
            private set;
        }
        public string Type
        {
            get;
            private set;
        }
        public string MacAddress
        {
            get;
            private set;
        }

        protected override int ReplyArgumentCount
        {
            get { return 1; }
        }
        protected override string[] ReplyArguments
        {
            set
            {
                if (value.Length != ReplyArgumentCount)
                    throw new ArgumentException("GetConnectionResponse: missing reply argument.");
                // The single reply argument packs five colon-separated fields: command, control
                // name, IP address, type and MAC address, in that order. With fewer than five
                // fields the indexing below throws IndexOutOfRangeException, and fields past the
                // fifth are ignored.
                var parts = value[0].Split(ReplyDelimiter);
                Command = parts[0];
                ControlName = parts[1];
                IpAddress = parts[2];
                Type = parts[3];
                MacAddress = parts[4];
            }
        }
    }
}
namespace Obtanix.VxService.Commands
{
    using System;
    using System.IO;

    internal class GetControlInfo : Command
    {
        public GetControlInfo(InfoType infoType, Action<Command> finished)
            : base(VxCommandId.GetControlInfo, finished)
        {
            _infoType = infoType;
        }

        public string Info
        {
            get;
            private set;
        }
        protected override int ReplyArgumentCount
        {
            get { return 1; }
        }
        protected override string[] ReplyArguments
        {
            set
            {
                if (value.Length != ReplyArgumentCount)
                    throw new ArgumentException("GetControlInfo: missing reply argument.");
                Info = value[0];
            }
        }
        /// <summary>
        /// StreamWriter.Write(int) writes the enum's number as decimal text, so SerialNumber goes
        /// out as "6" followed by endOfString.
        /// </summary>
        protected override void WriteRequestArguments(StreamWriter writer)
        {
            writer.Write((int)_infoType);
            writer.Write(endOfString);
        }

        /// <summary>
        /// These numbers are what the request carries, so reordering or renumbering members changes
        /// which item the device returns.
        /// </summary>
        public enum InfoType
        {
            ServiceVersion = 0,
            FootprintPN = 1,
            FootprintRevision = 2,
            FootprintDescription = 3,
            ItemNumber = 4,
            ItemNumberRevision = 5,
            SerialNumber = 6,
        }

        private InfoType _infoType;

    }
}
namespace Obtanix.VxService.Commands
{
    using System;
    using System.IO;

    internal class ChangePassword : Command
    {
        public ChangePassword(string password, Action<Command> finished)
            : base(VxCommandId.ChangePassword, finished)
        {
            _password = password;
        }
        public string Message
        {
            get;
            private set;
        }
        protected override int ReplyArgumentCount
        {
            get { return 1; }
        }
        protected override string[] ReplyArguments
        {
            set
            {
                if (value.Length != ReplyArgumentCount)
                    throw new ArgumentException("ChangePassword: missing reply argument.");
                Message = value[0];
            }
        }
        protected override void WriteRequestArguments(StreamWriter writer)
        {
            writer.Write(_password + endOfString);
        }

        private string _password;
    }
}
namespace Obtanix.VxService.Commands
{
    using System;

    internal class Logout : Command
    {
        public Logout(Action<Command> finished)
            : base(VxCommandId.Logout, finished)
        {
        }
    }
}
namespace Obtanix.VxService.Commands
{
    using System;
    using System.IO;
    using Obtanix.DataAccess.Security;

    internal class Login : Command
    {
        private AccountBasedSecurityCredentials _credentials;
        public Login(AccountBasedSecurityCredentials credentials, Action<Command> finished)
            : base(VxCommandId.Login, finished)
        {
            _credentials = credentials;
        }
        public string Message
        {
            get;
            private set;
        }
        protected override int ReplyArgumentCount
        {
            get { return 1; }
        }
        protected override string[] ReplyArguments
        {
            set
            {
                if (value.Length != ReplyArgumentCount)
                    throw new ArgumentException("Login: missing reply argument.");
                Message = value[0];
            }
        }
        /// <summary>
        /// Sends the account name and then the password as two separately terminated strings, in
        /// that order.
        /// </summary>
        protected override void WriteRequestArguments(StreamWriter writer)
        {
            writer.Write(_credentials.Name + endOfString);
            writer.Write(_credentials.Password + endOfString);
        }
    }
}
namespace Obtanix.VxService.Commands
{
    using System;

    internal class RebootControl : Command
    {
        public RebootControl(Action<Command> finished)
            : base(VxCommandId.RebootControl, finished)
        {
        }
    }
}
namespace Obtanix.VxService.Commands
{
    using System;

    internal class Terminate : Command
    {
        public Terminate(Action<Command> finished)
            : base(VxCommandId.Terminate, finished)
        {
        }
    }
}
namespace Obtanix.VxService.Commands
{
    using System;

    internal class ResetApp : Command
    {
        public ResetApp(Action<Command> finished)
            : base(VxCommandId.ResetApp, finished)
        {
        }
    }
}
namespace Obtanix.VxService.Commands
{
    using System;
    using System.IO;

    internal class StopApp : Command
    {
        public StopApp(Action<Command> finished)
            : base(VxCommandId.StopApp, finished)
        {
        }
    }
}
namespace Obtanix.VxService.Commands
{
    using System;
    using System.IO;

    internal class StartApp : Command
    {
        public StartApp(string applicationName, Action<Command> finished)
            : base(VxCommandId.StartApp, finished)
        {
            // Path.GetDirectoryName returns an empty string for a bare name such as "app.exe",
            // which passes, and "bin" for "bin\app.exe", which throws. Any directory part is
            // therefore refused before the name is stored for the request.
            if (!String.IsNullOrEmpty(Path.GetDirectoryName(applicationName)))
                throw new ArgumentException("Application name cannot include directory information.");
            _appName = applicationName;
        }
        protected override void WriteRequestArguments(StreamWriter writer)
        {
            writer.Write(_appName + endOfString);
        }

        string _appName;
    }
}
namespace Obtanix.VxService.Commands
{
    using System;

    internal class GetAppDir : Command
    {
        public GetAppDir(Action<Command> finished)
            : base(VxCommandId.GetAppDir, finished)
        {
        }
        protected override int ReplyArgumentCount
        {
            get { return 1; }
        }
        public string DirectoryName
        {
            get;
            private set;
        }
        protected override string[] ReplyArguments
        {
            set
            {
                if (value.Length != ReplyArgumentCount)
                    throw new ArgumentException("GetAppDir: missing reply argument.");
                DirectoryName = value[0];
            }
        }
    }
}
