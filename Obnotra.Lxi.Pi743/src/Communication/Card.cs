namespace Obnotra.Lxi.Communication
{
    /// <summary>
    /// A card that a device manager has found.
    /// </summary>
    public abstract class Card
    {
        /// <summary>
        /// True while the card is open.
        /// </summary>
        protected bool cardOpened;

        /// <summary>
        /// The card's handle; Open may take a new one.
        /// </summary>
        protected internal int cardId;

        /// <summary>
        /// The card's information, made by the derived card.
        /// </summary>
        protected CardInfo cardInfo;

        /// <summary>
        /// Gets the device manager that found the card.
        /// </summary>
        public DeviceManager Manager { get; protected set; }

        /// <summary>
        /// Gets the card's information.
        /// </summary>
        public abstract CardInfo Info { get; }

        /// <summary>
        /// Opens the card; the derived card asks its driver for the access.
        /// </summary>
        public virtual void Open(AccessType access)
        {
        }

        /// <summary>
        /// Closes the card.
        /// </summary>
        public virtual void Close()
        {
            this.cardOpened = false;
        }
    }

    /// <summary>
    /// Information about a card.
    /// </summary>
    public abstract class CardInfo
    {
        /// <summary>
        /// The card that this information describes.
        /// </summary>
        protected readonly Card card;

        /// <summary>
        /// Initializes a new instance of the <see cref="CardInfo" /> class; the type is the
        /// derived information's to describe.
        /// </summary>
        protected CardInfo(Card card, CardType type)
        {
            this.card = card;
        }

        /// <summary>
        /// Gets the card's current handle.
        /// </summary>
        public int Id
        {
            get { return this.card.cardId; }
        }
    }
}
