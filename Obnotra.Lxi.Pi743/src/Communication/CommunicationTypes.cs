using System;

namespace Obnotra.Lxi.Communication
{
    /// <summary>
    /// Kinds of cards that a chassis holds.
    /// </summary>
    public enum CardType
    {
        /// <summary>
        /// Programmable power supply.
        /// </summary>
        Psu
    }

    /// <summary>
    /// Access that a caller asks for when it opens a card.
    /// </summary>
    [Flags]
    public enum AccessType
    {
        /// <summary>
        /// The card may be used alongside other callers.
        /// </summary>
        AccessPermitted = 1,

        /// <summary>
        /// The card is used by this caller alone.
        /// </summary>
        AccessExclusive = 2,

        /// <summary>
        /// The caller waits until the access is granted.
        /// </summary>
        AccessWaitPermission = 4
    }

    /// <summary>
    /// Where a device manager finds its cards: a PXI resource or the host name of an LXI chassis,
    /// with the chassis' echo and rpc ports.
    /// </summary>
    public sealed class DeviceInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfo" /> class.
        /// </summary>
        public DeviceInfo(string resource, int echoPort, int rpcPort)
        {
            this.Resource = resource;
            this.EchoPort = echoPort;
            this.RpcPort = rpcPort;
        }

        /// <summary>
        /// Gets the resource: none or a PXI resource for the local PXI bus, else a host name.
        /// </summary>
        public string Resource { get; }

        /// <summary>
        /// Gets the chassis' echo port.
        /// </summary>
        public int EchoPort { get; }

        /// <summary>
        /// Gets the chassis' port for requests.
        /// </summary>
        public int RpcPort { get; }
    }
}
