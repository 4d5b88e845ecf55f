namespace Obnotra.Lxi.Pi743
{
#pragma warning disable 1591, 1573

    #region Using

    using System.Text;
    using Obnotra.Lxi.Communication;

    #endregion

    /// <summary>
    /// Represents module information.
    /// </summary>
    public sealed class PsuCardInfo : CardInfo
    {
        #region Fields

        private readonly int bus, device;
        private readonly int serialNumber;
        #endregion

        internal PsuCardInfo(PsuCard baseCard, int bus, int device, int serialNumber)
            : base(baseCard, CardType.Psu)
        {
            this.bus = bus;            
            this.device = device;
            this.serialNumber = serialNumber;
        }

        #region Properies

        /// <summary>
        /// Gets PXI bus number.
        /// </summary>
        public int Bus
        {
            get { return this.bus; }
        }

        /// <summary>
        /// Gets PXI device number.
        /// </summary>
        public int Device
        {
            get { return this.device; }
        }

        /// <summary>
        /// Gets card's serial number.
        /// </summary>
        public string SerialNumber
        {
            // The serial number comes from the card ID read at construction and is formatted in
            // the current culture.
            get { return this.serialNumber.ToString(); }
        }
        #endregion 

        #region Methods

        /// <summary>
        /// Starts a module self test.
        /// </summary>
        /// <param name="errorMessage">String is provided to wrap possible error messages</param>
        /// <returns>True - selftest successed, False - selftest failed.</returns>
        public bool SelfTest(StringBuilder errorMessage)
        {            
            // SelfTest returns whatever the driver reports in result; failure text is appended to
            // the caller's StringBuilder.
            bool result = false;
            ((PsuCard)card).PreAction();            
            ((PsuCard)card).PsuManager.SelfTest((uint)card.Info.Id, out result, errorMessage);
            return result;
        }

        /// <summary>
        /// This function tests a card memory:
        /// Array sizes of all parameters has to be equal!!!
        /// </summary>
        /// <param name="errorAddress">Array, that will contain addresses of all revealed memory errors.</param>
        /// <param name="errorData">Array, that will contain bad data from addresses from <paramref name="errorAddress"/> array.</param>
        /// <param name="expectedData">Array, that will contain good data from addresses from <paramref name="errorAddress"/> array.</param>
        /// <param name="foundErrors">Total number of founded errors.</param>
        /// <exception cref="System.ArgumentNullException"/>
        /// <exception cref="System.ArgumentException"/>
        /// <exception cref="Exception"/>
        public void MemoryErrors(ref int[] errorAddress, ref int[] errorData, ref int[] expectedData, ref int foundErrors)
        {
            uint[] _errorAddress, _errorData, _expectedData;
            uint _foundErrors = 0;
            if (errorAddress == null)
            {
                throw new System.ArgumentNullException("errorAddress");
            }

            if (errorData == null)
            {
                throw new System.ArgumentNullException("errorData");
            }

            if (expectedData == null)
            {
                throw new System.ArgumentNullException("expectedData");
            }

            // The capacity requested from the driver is the shortest of the three arrays, e.g.
            // lengths 10, 8 and 12 request 8.
            uint errRequested = (uint)errorAddress.Length;
            if (errRequested > expectedData.Length)
            {
                errRequested = (uint)expectedData.Length;
            }

            if (errRequested > errorData.Length)
            {
                errRequested = (uint)errorData.Length;
            }

            // Empty arrays are rejected before the driver is called, since no error slots could be
            // reported.
            if (errRequested == 0)
            {
                throw new System.ArgumentException("Array has to be greather then 0");
            }

            _errorAddress = new uint[errRequested];
            _errorData = new uint[errRequested];
            // Unsigned buffers are used for the driver call and copied back with int casts, so
            // values above int.MaxValue become negative.
            _expectedData = new uint[errRequested];
            
            ((PsuCard)card).PsuManager.MemoryTest((uint)card.Info.Id, errRequested, ref _errorAddress, ref _errorData, ref _expectedData, ref _foundErrors);
            foundErrors = (int)_foundErrors;
            // The copies assume foundErrors never exceeds errRequested; a larger count would
            // overrun the caller's arrays.
            for (int i = 0; i < foundErrors; i++)
            {
                errorAddress[i] = (int)_errorAddress[i];
            }

            for (int i = 0; i < foundErrors; i++)
            {
                errorData[i] = (int)_errorData[i];
            }

            for (int i = 0; i < foundErrors; i++)
            {
                expectedData[i] = (int)_expectedData[i];
            }
        }
        #endregion
    }
}
