using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace Obnotra.Lxi.Communication
{
    /// <summary>
    /// Finds cards on the local PXI bus, or in an LXI chassis on the network, and holds the cards
    /// that a derived manager loads.
    /// </summary>
    /// <remarks>
    /// No resource, or a PXI resource such as PXI3::15::INSTR, means the local PXI bus; a PXI
    /// resource also names the card's bus and device in <see cref="Data"/>. Any other resource is
    /// the host name of a chassis, reached over TCP at its rpc port.
    /// </remarks>
    public abstract class DeviceManager
    {
        /// <summary>
        /// The chassis' echo port when none is given.
        /// </summary>
        public const int DefaultEchoPort = 7;

        /// <summary>
        /// The chassis' rpc port when none is given.
        /// </summary>
        public const int DefaultRpcPort = 9743;

        private static readonly Regex PxiResource = new Regex(@"^PXI(\d+)::(\d+)::INSTR$", RegexOptions.IgnoreCase);

        private DeviceInfo deviceInfo;
        private TcpClient client;

        /// <summary>
        /// Initializes a new instance for the local PXI bus; Connect connects.
        /// </summary>
        protected DeviceManager()
            : this((string)null, false)
        {
        }

        /// <summary>
        /// Initializes a new instance and connects to the resource.
        /// </summary>
        protected DeviceManager(string resource)
            : this(resource, true)
        {
        }

        /// <summary>
        /// Initializes a new instance; with connect false it only keeps the resource.
        /// </summary>
        protected DeviceManager(string resource, bool connect)
            : this(resource, DefaultEchoPort, connect)
        {
        }

        /// <summary>
        /// Initializes a new instance and connects to the resource.
        /// </summary>
        protected DeviceManager(string resource, int echoPort)
            : this(resource, echoPort, true)
        {
        }

        /// <summary>
        /// Initializes a new instance; with connect false it only keeps the resource.
        /// </summary>
        protected DeviceManager(string resource, int echoPort, bool connect)
            : this(resource, echoPort, DefaultRpcPort, connect)
        {
        }

        /// <summary>
        /// Initializes a new instance and connects to the resource.
        /// </summary>
        protected DeviceManager(string resource, int echoPort, int rpcPort)
            : this(resource, echoPort, rpcPort, true)
        {
        }

        /// <summary>
        /// Initializes a new instance; with connect false it only keeps the resource.
        /// </summary>
        protected DeviceManager(string resource, int echoPort, int rpcPort, bool connect)
            : this(new DeviceInfo(resource, echoPort, rpcPort), connect)
        {
        }

        /// <summary>
        /// Initializes a new instance and connects to the device.
        /// </summary>
        protected DeviceManager(DeviceInfo devInfo)
            : this(devInfo, true)
        {
        }

        /// <summary>
        /// Initializes a new instance; with connect false it only keeps the device information.
        /// </summary>
        protected DeviceManager(DeviceInfo devInfo, bool connect)
        {
            this.deviceInfo = devInfo;
            this.CardList = new List<Card>();
            this.Data = new Dictionary<string, object>();
            this.LxiManagement = new LxiManagement(this);
            if (connect)
            {
                this.Open();
            }
        }

        /// <summary>
        /// Occurs when a card fails to load; the other cards still load.
        /// </summary>
        public event EventHandler<ThreadExceptionEventArgs> LoadCardsException;

        /// <summary>
        /// Gets the loaded cards.
        /// </summary>
        public ReadOnlyCollection<Card> Cards
        {
            get { return this.CardList.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the chassis' access management.
        /// </summary>
        public LxiManagement LxiManagement { get; }

        /// <summary>
        /// Gets the cards that the derived manager loads.
        /// </summary>
        protected List<Card> CardList { get; }

        /// <summary>
        /// Gets what the resource names: "bus" and "device" for a PXI resource.
        /// </summary>
        protected IDictionary<string, object> Data { get; }

        /// <summary>
        /// Gets the connection to the chassis; null on the local PXI bus.
        /// </summary>
        protected internal MessageStream Stream { get; private set; }

        /// <summary>
        /// Gets whether the cards are on the local PXI bus.
        /// </summary>
        public bool IsPxiDevice()
        {
            return string.IsNullOrEmpty(this.deviceInfo.Resource) || PxiResource.IsMatch(this.deviceInfo.Resource);
        }

        /// <summary>
        /// Connects to the kept resource.
        /// </summary>
        public virtual void Connect()
        {
            this.Open();
        }

        /// <summary>
        /// Connects to the device.
        /// </summary>
        public virtual void Connect(DeviceInfo devInfo)
        {
            this.deviceInfo = devInfo;
            this.Open();
        }

        /// <summary>
        /// Connects to the resource.
        /// </summary>
        public virtual void Connect(string resource)
        {
            this.Connect(resource, DefaultEchoPort);
        }

        /// <summary>
        /// Connects to the resource.
        /// </summary>
        public virtual void Connect(string resource, int echoPort)
        {
            this.Connect(resource, echoPort, DefaultRpcPort);
        }

        /// <summary>
        /// Connects to the resource.
        /// </summary>
        public virtual void Connect(string resource, int echoPort, int rpcPort)
        {
            this.deviceInfo = new DeviceInfo(resource, echoPort, rpcPort);
            this.Open();
        }

        /// <summary>
        /// Closes the connection and forgets the cards.
        /// </summary>
        public virtual void Disconnect()
        {
            if (this.client != null)
            {
                this.client.Close();
                this.client = null;
                this.Stream = null;
            }

            this.CardList.Clear();
            this.Data.Clear();
        }

        /// <summary>
        /// Raises the <see cref="LoadCardsException"/> event.
        /// </summary>
        protected virtual void OnLoadCardsException(Exception exception)
        {
            this.LoadCardsException?.Invoke(this, new ThreadExceptionEventArgs(exception));
        }

        private void Open()
        {
            this.Disconnect();
            Match pxi = PxiResource.Match(this.deviceInfo.Resource ?? string.Empty);
            if (pxi.Success)
            {
                this.Data["bus"] = pxi.Groups[1].Value;
                this.Data["device"] = pxi.Groups[2].Value;
            }
            else if (!this.IsPxiDevice())
            {
                this.client = new TcpClient(this.deviceInfo.Resource, this.deviceInfo.RpcPort);
                this.Stream = new MessageStream(this.client.GetStream());
            }
        }
    }
}
