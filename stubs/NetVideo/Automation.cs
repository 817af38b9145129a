// Stand-in for the NetVideo SDK's automation: the server's user events and macros, and raising a
// user event on the server.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NetVideo
{
    public class NetVideoAutomation
    {
        private readonly NetVideoServer _server;

        internal NetVideoAutomation(NetVideoServer server)
        {
            _server = server;
        }

        public async Task<AutomationEvents> GetAllEventsAsync(CancellationToken token)
        {
            var reply = await _server.CallAsync(token, "events").ConfigureAwait(false);
            return new AutomationEvents(Enumerable.Range(0, (int)reply[0])
                .Select(i => new UserAutomationEvent((int)reply[1 + i * 2], (int)reply[2 + i * 2])).ToList());
        }

        public async Task<IList<AutomationMacro>> GetAllMacrosAsync(CancellationToken token)
        {
            var reply = await _server.CallAsync(token, "macros").ConfigureAwait(false);
            return Enumerable.Range(0, (int)reply[0])
                .Select(i => new AutomationMacro((int)reply[1 + i * 2], (string)reply[2 + i * 2])).ToList();
        }

        /// <summary>InvalidOperationException when the server has no such event.</summary>
        public void RaiseUserEvent(UserAutomationEvent userEvent)
        {
            _server.Call("raise", userEvent.ID);
        }
    }

    public class AutomationEvents
    {
        internal AutomationEvents(IList<UserAutomationEvent> userEvents)
        {
            UserEvents = userEvents;
        }

        public int Count => UserEvents.Count;

        public IList<UserAutomationEvent> UserEvents { get; }
    }

    /// <summary>A user event of the server, which runs the macro MacrosID.</summary>
    public class UserAutomationEvent
    {
        internal UserAutomationEvent(int id, int macrosId)
        {
            ID = id;
            MacrosID = macrosId;
        }

        internal int ID { get; }

        public int MacrosID { get; }
    }

    public class AutomationMacro
    {
        internal AutomationMacro(int id, string name)
        {
            ID = id;
            Name = name;
        }

        public int ID { get; }

        public string Name { get; }
    }
}
