// Stand-in for the Bastion security host: the device tree read from a file, a server host and a
// workstation host that load the driver plug-in, the net between them, an event log, a device
// lock and a licence server that always refuses. Everything the driver sends is printed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using ESProm.Addons.NDebug.Common;
using ESProm.Bastion.IKDv2;
using ESProm.Bastion.IKDv2.Devices;
using ESProm.Bastion.IKDv2.Sources;
using Fors.Bastion.Com;

namespace BastionHost
{
    /// <summary>
    /// The host's world: devices, licence lists, hosts and the net that joins them.
    /// </summary>
    public class Bastion : IBLicenseManager
    {
        private readonly Dictionary<uint, List<uint>> _licenceLists = new Dictionary<uint, List<uint>>();
        private readonly ConcurrentQueue<uint> _licenceAnswers = new ConcurrentQueue<uint>();
        private readonly BlockingCollection<Action> _net = new BlockingCollection<Action>();
        private readonly Dictionary<string, int> _messageStates;
        private uint _nextList;
        private int _nextSdn, _lockId, _lockCounter;

        public Bastion(XDocument tree, Action<string> output)
        {
            Output = output;
            NDebugConsole.Output = (text, color) => Print("debug", text);
            Roots = tree.Root.Elements("device").Select(x => new HostDevice(this, x)).ToList();
            _nextSdn = All(Roots).Max(x => x.SDN) + 1;
            _messageStates = tree.Root.Elements("message").ToDictionary(x => x.Attribute("type").Value + ":" + x.Attribute("code").Value, x => (int)x.Attribute("state"));
            new Thread(() => { foreach (var deliver in _net.GetConsumingEnumerable()) deliver(); }) { IsBackground = true }.Start();
        }

        public Action<string> Output { get; }
        public List<HostDevice> Roots { get; private set; }
        public List<Host> Hosts { get; } = new List<Host>();
        public int DriverId { get; private set; }
        public Host Server => Hosts.FirstOrDefault(x => x.IsServer);

        public void Print(string source, string text) => Output($"{source}: {text}");

        public HostDevice Find(int sdn) => All(Roots).FirstOrDefault(x => x.SDN == sdn);

        public static IEnumerable<HostDevice> All(IEnumerable<HostDevice> devices) =>
            devices.SelectMany(x => new[] { x }.Concat(All(x.Children.Cast<HostDevice>())));

        internal int NextSdn() => Interlocked.Increment(ref _nextSdn) - 1;

        internal int? MessageState(int devType, int code) =>
            _messageStates.TryGetValue(devType + ":" + code, out var state) ? state : (int?)null;

        /// <summary>
        /// Loads the driver plug-in as the host finds it: the class that gives the driver's info,
        /// then the driver class it names. The server side is started by Restore, as after a Wait.
        /// </summary>
        public Host Start(Assembly driver, bool server)
        {
            var types = driver.GetExportedTypes();
            var info = (IBDriverInfo2)Activator.CreateInstance(types.First(x => typeof(IBDriverInfo2).IsAssignableFrom(x)));
            DriverId = info.DRIVERID;
            var host = new Host(this, server, Hosts.Count + 1);
            host.DriverClass = (IBCustomDeviceClass)Activator.CreateInstance(types.First(x => x.GUID == info.DriverClassCLSID));
            host.DriverClass.Core = host;
            host.DriverClass.InitDriverClass();
            lock (Hosts) Hosts.Add(host);
            var port = Roots.First().Port;
            if (server)
            {
                host.Instance = (IBCustomDevice)host.DriverClass.CreateInst(port, host.SocketNo);
                host.Instance.CreateInit(port, host.SocketNo, host.DriverClass);
                Restore();
            }
            else
            {
                host.Client = host.DriverClass.CreateClient(port, host.SocketNo);
                host.Client.CreateInit(port, host.SocketNo, host.DriverClass);
            }
            return host;
        }

        public void Wait() => Server.Instance.Wait();

        public void Restore()
        {
            Server.Instance.Restore();
            AnswerLicences();
        }

        public void ReceiveLimit(uint listId, int count) => Server.Instance.ReceiveLimit(listId, count);

        /// <summary>
        /// Gives a directive as an operator would; the device type comes from the tree.
        /// </summary>
        public bool Control(Host host, int code, int sdn, string param)
        {
            Print(host.Name, $"directive {code} to {sdn} {param}");
            var devType = Find(sdn)?.DevType ?? 0;
            return host.IsServer
                ? host.Instance.ControlDevice(sdn, devType, code, "operator", TControlSource.tcsOperator, param)
                : host.Client.ControlDevice(sdn, devType, code, "operator", TControlSource.tcsOperator, param);
        }

        public void Stop()
        {
            foreach (var host in Hosts)
            {
                host.Instance?.DestroyDone();
                host.Client?.DestroyDone();
                host.DriverClass.DoneDriverClass();
            }
            // The net's thread ends with the hosts, so the process leaves none of it running.
            lock (Hosts) _net.CompleteAdding();
        }

        /// <summary>
        /// Sends to the driver of every other host (and of this one with toSelf), in order and on
        /// the net's own thread.
        /// </summary>
        internal void Broadcast(Host from, string data, bool toSelf)
        {
            Print(from.Name, "net " + data);
            lock (Hosts)
                foreach (var host in Hosts.Where(x => (toSelf || x != from) && !_net.IsAddingCompleted))
                    _net.Add(() => host.DriverClass?.ReceiveNetString(data, from.SocketNo));
        }

        /// <summary>
        /// Replaces the saved driver devices; state and licence stay with each SDN.
        /// </summary>
        internal void Save(IEnumerable<HostDevice> saved)
        {
            var old = All(Roots).ToDictionary(x => x.SDN);
            var roots = saved.ToList();
            foreach (var device in All(roots).Where(x => old.ContainsKey(x.SDN)))
                device.CopyStateFrom(old[device.SDN]);
            Roots = Roots.Select(x => roots.FirstOrDefault(y => y.SDN == x.SDN) ?? x).ToList();
        }

        internal bool Lock(out int lockId)
        {
            var id = Interlocked.Increment(ref _lockCounter);
            lockId = Interlocked.CompareExchange(ref _lockId, id, 0) == 0 ? id : -1;
            return lockId > 0;
        }

        internal void Unlock(int lockId) => Interlocked.CompareExchange(ref _lockId, 0, lockId);

        #region licence server: every request is refused

        public uint RegisterModule(uint licenseId, uint port)
        {
            lock (_licenceLists)
            {
                _licenceLists[++_nextList] = new List<uint>();
                Print("licence", $"list {_nextList}: licence {licenseId}, port {port}");
                return _nextList;
            }
        }

        public void UnRegisterModule(uint listId)
        {
            lock (_licenceLists) _licenceLists.Remove(listId);
        }

        /// <summary>
        /// A device in a list is unlicensed until the licence is granted, which this server never does.
        /// </summary>
        public void AddEntitiyToList(uint listId, uint sdn)
        {
            lock (_licenceLists) _licenceLists[listId].Add(sdn);
            var device = Find((int)sdn);
            if (device != null) device.Listed = true;
        }

        public void ClearEntitiesList(uint listId)
        {
            lock (_licenceLists)
                if (_licenceLists.TryGetValue(listId, out var list)) list.Clear();
        }

        public void GetLicense(uint listId)
        {
            lock (_licenceLists) Print("licence", $"list {listId} ({string.Join(", ", _licenceLists[listId])}): refused");
            _licenceAnswers.Enqueue(listId);
        }

        /// <summary>
        /// The licence server's answers reach the server side after the call that asked for them.
        /// </summary>
        private void AnswerLicences()
        {
            while (_licenceAnswers.TryDequeue(out var listId))
                ReceiveLimit(listId, 0);
        }

        #endregion
    }

    /// <summary>
    /// One host of the system, the server (driver host) or a workstation, as its core object.
    /// </summary>
    public class Host : IBCore4, IBAppEnviron, IBDeviceManager3, IBEventManager, IBNetManager, IBLockManager
    {
        private readonly Bastion _world;

        public Host(Bastion world, bool isServer, int socketNo)
        {
            _world = world;
            IsServer = isServer;
            SocketNo = socketNo;
            Name = isServer ? "server" : "workstation";
        }

        public bool IsServer { get; }
        public string Name { get; }
        public IBCustomDeviceClass DriverClass { get; set; }
        public IBCustomDevice Instance { get; set; }
        public IBNetDriver Client { get; set; }

        public IBAppEnviron AppEnviron => this;
        public IBDeviceManager DeviceManager => this;
        public IBEventManager EventManager => this;
        public IBNetManager NetManager => this;
        public IBLicenseManager LicenseManager => _world;
        public IBLockManager LockManager => this;
        public bool IsDriverHost() => IsServer;

        public bool HaveModalForm => false;
        public bool AppMinimized => false;
        public int MainWnd => 0;

        public IBSubDevice GetSubDeviceBySdn(int sdn) => _world.Find(sdn);
        public IBSubDevice GetDriverDevice(int port) => _world.Roots.FirstOrDefault(x => x.Port == port);

        public IBUnknownList LogicDeviceListByDriverID(int driverId) =>
            new UnknownList(driverId == _world.DriverId ? _world.Roots : Enumerable.Empty<HostDevice>());

        public IBUnknownList CloneLogicDevices(IBUnknownList list, CloneFlags flags) =>
            new UnknownList(((UnknownList)list).Cast<HostDevice>().Select(x => x.Clone()));

        public void SaveLogicDeviceList(IBUnknownList list)
        {
            _world.Save(((UnknownList)list).Cast<HostDevice>());
            _world.Print(Name, "device tree saved");
        }

        public IBMsgRecord CreateMessage(int sdn, int code) => new HostMessage { Sdn = sdn, Code = code };

        public void ProcessMessage(IBMsgRecord msg)
        {
            var message = (HostMessage)msg;
            _world.Print(Name, $"event {message.Sdn} {_world.Find(message.Sdn)?.Name}: code {message.Code}, state {message.State}, {message.Time:dd.MM.yyyy HH:mm:ss} {message.DetectedStr}"
                + (message.Image != null ? $", image {message.Image.Length} bytes" : ""));
        }

        public int SocketNo { get; }

        public void BroadcastMessage(string data, int driverId, int socketNo, bool toSelf) => _world.Broadcast(this, data, toSelf);

        public bool LockDevices(int driverId, out int lockId, out string sysMessage)
        {
            var locked = _world.Lock(out lockId);
            sysMessage = locked ? "" : $"The devices of driver {driverId} are being edited on another host";
            return locked;
        }

        public void Unlock(int lockId) => _world.Unlock(lockId);
    }

    /// <summary>
    /// A device of the tree. Attributes other than sdn, type, name, port, address and active are
    /// its driver-specific parameters.
    /// </summary>
    public class HostDevice : IBSubDevice, IBSubDevice2, IBSubDevice3, IBSubDeviceExtendedState, IBSpecificParams,
        IBDevTypeInfo, IBDevTypeMessages
    {
        private static readonly string[] CoreAttributes = { "sdn", "type", "name", "port", "address", "active" };
        private readonly Bastion _world;
        private readonly Dictionary<string, string> _params;
        private int _state;

        internal HostDevice(Bastion world, XElement element)
            : this(world, (int)element.Attribute("sdn"), (int)element.Attribute("type"))
        {
            Name = (string)element.Attribute("name");
            Port = (int?)element.Attribute("port") ?? 0;
            Address = (int?)element.Attribute("address") ?? 0;
            IsActive = (bool?)element.Attribute("active") ?? true;
            foreach (var attribute in element.Attributes().Where(x => !CoreAttributes.Contains(x.Name.LocalName)))
                _params[attribute.Name.LocalName] = attribute.Value;
            Children.AddRange(element.Elements("device").Select(x => new HostDevice(world, x)));
        }

        private HostDevice(Bastion world, int sdn, int devType, Dictionary<string, string> parameters = null)
        {
            _world = world;
            SDN = sdn;
            DevType = devType;
            IsActive = true;
            _params = new Dictionary<string, string>(parameters ?? new Dictionary<string, string>());
        }

        public int SDN { get; }
        public int DevType { get; }
        public int Port { get; private set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public int Address { get; set; }
        public bool Visible { get; set; } = true;
        public UnknownList Children { get; } = new UnknownList();
        internal bool Listed { get; set; }

        /// <summary>
        /// A camera (type 1) or an analytics child (type 37) takes a licence, which this server never
        /// grants, listed or not.
        /// </summary>
        public bool IsLicensing => !Listed && DevType != (int)IBDeviceTypes.Camera && DevType != 37;
        public bool IsServerConnected => _world.Server != null;

        public int State
        {
            get => _state;
            set
            {
                if (_state == value) return;
                _state = value;
                _world.Print("state", $"{SDN} {Name}: {value}");
            }
        }

        public object SpecificParams => this;
        public object Childs => Children;
        public IBUnknownList InternalChildrenList => Children;
        IBDevTypeInfo IBSubDevice3.DevType => this;
        public IBDevTypeMessages Messages => this;

        public IBDevTypeMessage MessageByCode(int code)
        {
            var state = _world.MessageState(DevType, code);
            return state == null ? null : new HostMessage { State = state.Value };
        }

        public int AddState(int state, DateTime time)
        {
            State = state;
            return state;
        }

        public IBSubDevice AddChild(int devType, bool isInternal)
        {
            var child = new HostDevice(_world, _world.NextSdn(), devType);
            Children.Add(child);
            return child;
        }

        public void RemoveChild(IBSubDevice child) => Children.Remove(child);

        internal HostDevice Clone()
        {
            var copy = new HostDevice(_world, SDN, DevType, _params) { Name = Name, Port = Port, IsActive = IsActive, Address = Address, Visible = Visible };
            copy.CopyStateFrom(this);
            copy.Children.AddRange(Children.Cast<HostDevice>().Select(x => x.Clone()));
            return copy;
        }

        internal void CopyStateFrom(HostDevice device)
        {
            _state = device._state;
            Listed = device.Listed;
        }

        public bool ReadBool(string name, bool def) => _params.TryGetValue(name, out var value) ? bool.Parse(value) : def;
        public int ReadInt(string name, int def) => _params.TryGetValue(name, out var value) ? int.Parse(value) : def;
        public string ReadStr(string name, string def) => _params.TryGetValue(name, out var value) ? value : def;
        public void WriteBool(string name, bool value) => _params[name] = value.ToString();
        public void WriteInt(string name, int value) => _params[name] = value.ToString();
        public void WriteStr(string name, string value) => _params[name] = value;
    }

    public class UnknownList : List<object>, IBUnknownList
    {
        public UnknownList(IEnumerable<object> items = null) : base(items ?? Enumerable.Empty<object>())
        {
        }
    }

    /// <summary>
    /// An event record, and the new state a device type's message gives.
    /// </summary>
    public class HostMessage : IBMsgRecord, IBMsgRecord2, IBDevTypeMessage
    {
        public int Sdn { get; set; }
        public int Code { get; set; }
        public DateTime Time { get; set; }
        public string DetectedStr { get; set; }
        public int State { get; set; }
        public int NewState => State;
        public byte[] Image { get; private set; }

        public void AttachImage(IntPtr image, int length)
        {
            Image = new byte[length];
            Marshal.Copy(image, Image, 0, length);
        }
    }
}
