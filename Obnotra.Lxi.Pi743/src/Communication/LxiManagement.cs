using System;
using System.Globalization;

namespace Obnotra.Lxi.Communication
{
    /// <summary>
    /// Asks an LXI chassis for access to its cards.
    /// </summary>
    public sealed class LxiManagement
    {
        /// <summary>
        /// Identifier of the access request: (identifier, CardType, Int32 card handle, AccessType);
        /// the reply is the status alone. Card functions use identifiers far above it.
        /// </summary>
        private const uint ChangeCardAccessRequest = 1;

        private readonly DeviceManager manager;

        internal LxiManagement(DeviceManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Asks the chassis for the access to a card; on the local PXI bus there is no chassis to
        /// ask.
        /// </summary>
        /// <exception cref="InvalidOperationException">The chassis refused the access.</exception>
        public void ChangeCardAccess(CardType cardType, int cardId, AccessType access)
        {
            if (this.manager.IsPxiDevice())
            {
                return;
            }

            int status;
            lock (this.manager)
            {
                this.manager.Stream.SendMessage(ChangeCardAccessRequest, cardType, cardId, access);
                status = (int)this.manager.Stream.ReceiveMessage()[0];
            }

            if (status != 0)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    "The chassis refused {0} access to card {1} (status {2}).", access, cardId, status));
            }
        }
    }
}
