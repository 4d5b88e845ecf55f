namespace Obnotra.Lxi.Pi743
{
    #region Using

    using System.Globalization;
    using Obnotra.Lxi.Communication;

    #endregion

    /// <summary>
    /// This class represents Pi743 card (PXIe or LXI).
    /// </summary>
    public sealed class PsuCard : Card
    {
        #region Fields

        private readonly int bus, device;

        /// <summary>
        /// This filed represents card's resource and used for internal purposes only.
        /// </summary>        
        private readonly string visaResource;

        private PsuChannel psuChannel;
        private PsuCalibration psuCalibration;
        private PsuTriggering psuTriggering;
        #endregion
        #region Private methods

        /// <summary>
        /// Internal method represents pre-action of the all access method.
        /// </summary>
        internal void PreAction()
        {
            // Every public access method calls this first, so calls on a closed card fail with
            // CardIsNotOpened instead of reaching the driver with a stale handle.
            if (!this.cardOpened)
            {
                throw new PsuException(PsuErrorCode.CardIsNotOpened);
            }
        }
        #endregion
        /// <summary>
        /// The constructor opens the card only long enough to read its ID and build the info and
        /// sub-objects; the finally block closes it again, so a new card starts closed and callers
        /// must call Open before any access method.
        /// </summary>
        internal PsuCard(PsuDeviceManager deviceManager, int bus, int device, int cardHandle)
        {
            this.bus = bus;
            this.device = device;
            this.Manager = deviceManager;
            this.cardId = cardHandle;

            // The VISA resource string is built from bus and device, e.g. bus 3 and device 15 give
            // "PXI3::15::INSTR"; Open reuses it, so it must stay stable for the card's lifetime.
            this.visaResource = string.Format(CultureInfo.CurrentCulture, "PXI{0}::{1}::INSTR", bus, device);

            try
            {
                // PXI cards get a handle from Init; LXI cards keep the supplied handle and only
                // request access on the LAN side.
                if (deviceManager.IsPxiDevice())
                {
                    deviceManager.Init(this.visaResource, false, false, out this.cardId);
                }
                else
                {
                    this.Manager.LxiManagement.ChangeCardAccess(CardType.Psu, this.cardId, AccessType.AccessPermitted);
                }

                // This must be set before ReadID and the sub-objects are built, and also so that
                // Close in the finally block actually releases the handle.
                cardOpened = true;
                cardInfo = new PsuCardInfo(this, bus, device, (int)deviceManager.ReadID((uint)this.cardId));
                psuChannel = new PsuChannel(this);
                psuCalibration = new PsuCalibration(this);
                psuTriggering = new PsuTriggering(this);
            }
            finally
            {
                // This runs on success and on failure, so the handle is never left open after
                // construction, including when ReadID throws.
                this.Close();
            }
        }

        #region Class overrides

        /// <summary>
        /// Resets the card.
        /// </summary>
        public void Reset()
        {
            this.PreAction();
            this.PsuManager.Reset((uint)this.cardId);
        }

        /// <summary>
        /// Closes the card.
        /// </summary>
        /// <exception cref="Obnotra.Lxi.Pi743.PsuException">\n - errCardHandle</exception>
        public override void Close()
        {
            // Close is a no-op on an unopened card, which lets the constructor's finally block
            // call it whatever state it ends in.
            if (cardOpened)
            {
                this.PsuManager.Close((uint)cardId);                
                base.Close();
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets Card info.
        /// </summary>
        public override CardInfo Info
        {
            get { return this.cardInfo; }
        }
        #endregion

        /// <summary>
        /// Opens the card.
        /// </summary>
        /// <param name="access">Permitted access (<see cref="AccessType">Access type</see> for details).</param>
        public override void Open(Obnotra.Lxi.Communication.AccessType access = AccessType.AccessWaitPermission | AccessType.AccessExclusive)
        {
            if (!cardOpened)
            {
                // The base class is always opened with wait-permission plus exclusive, whatever
                // access the caller asked for.
                base.Open(AccessType.AccessWaitPermission | AccessType.AccessExclusive);

                // A PXI card always gets its handle from Init. On a chassis only a single exclusive
                // or wait-permission flag takes the Init path; any other value, including the
                // default combination of both flags, takes the reservation branch.
                if (this.PsuManager.IsPxiDevice() || (access == AccessType.AccessExclusive) || (access == AccessType.AccessWaitPermission))
                {
                    this.PsuManager.Init(this.visaResource, false, false, out this.cardId);
                }
                else //Card reservation
                {
                    // The handle becomes the card's one-based position in the manager's list, e.g.
                    // the third card gets 3; if the card is not in the list, the count ends at the
                    // list length.
                    this.cardId = 0;
                    foreach (Card card in this.Manager.Cards)
                    {
                        this.cardId++;
                        if (object.ReferenceEquals(card, this))
                        {
                            break;
                        }
                    }

                    this.PsuManager.LxiManagement.ChangeCardAccess(CardType.Psu, this.cardId, AccessType.AccessPermitted);
                }

                cardOpened = true;
            }
        }

        #region Device properties

        /// <summary>
        /// Gets device manager specific for this module.
        /// </summary>
        public PsuDeviceManager PsuManager
        {
            get { return (PsuDeviceManager)this.Manager; }
        }

        /// <summary>
        /// Gets power supply channel.
        /// </summary>
        public PsuChannel Channel
        {
            get { return this.psuChannel; }
        }

        /// <summary>
        /// Gets calibration options.
        /// </summary>
        public PsuCalibration Calibration
        {
            get { return this.psuCalibration; }
        }

        /// <summary>
        /// Gets trigger options.
        /// </summary>
        public PsuTriggering Triggering
        {
            get { return this.psuTriggering; }
        }

        #endregion
    }
}
