namespace Obnotra.Lxi.Pi743
{
    #region Using

    using System;

    #endregion

    /// <summary>
    /// The exception that a card or the driver reports with a <see cref="PsuErrorCode"/>.
    /// </summary>
    public sealed class PsuException : Exception
    {
        /// <summary>
        /// Initializes a new instance with the message of the code.
        /// </summary>
        public PsuException(PsuErrorCode code)
            : base(PsuErrors.GetMessage(code))
        {
            this.Code = code;
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        public PsuErrorCode Code { get; }

        /// <summary>
        /// Tests a driver status for a card: 0 returns, an error (negative) throws, a warning
        /// (positive) raises the manager's CheckWarning and throws only when a handler sets
        /// WarningAsException.
        /// </summary>
        internal static void TestReturnCode(int status, PsuDeviceManager manager, uint cardHandle)
        {
            TestReturnCode(status, manager, (int?)cardHandle);
        }

        /// <summary>
        /// Tests a driver status that belongs to no card.
        /// </summary>
        internal static void TestReturnCode(int status, PsuDeviceManager manager)
        {
            TestReturnCode(status, manager, null);
        }

        private static void TestReturnCode(int status, PsuDeviceManager manager, int? cardHandle)
        {
            if (status < 0)
            {
                throw new PsuException((PsuErrorCode)status);
            }

            if (status > 0)
            {
                var warning = new WarningEventArgs { CardHandle = cardHandle, Code = status, Text = PsuErrors.GetMessage(status) };
                manager.NotifyAboutWarning(manager, warning);
                if (warning.WarningAsException)
                {
                    throw new PsuException((PsuErrorCode)status);
                }
            }
        }
    }
}
