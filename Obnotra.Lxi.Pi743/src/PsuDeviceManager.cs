/*
 * Manages PSU cards that are reached either through a local native driver or over a message stream
 * to a networked chassis. Construction or Connect first sets up the connection in the base class
 * and then runs initialize. initialize enumerates cards through FindInstruments, wraps each one as
 * a PsuCard in CardList, and opens one card exclusively when the resource data names a bus and
 * device. Every internal API method follows one pattern: IsPxiDevice picks the path, the local
 * path calls the matching NativeMethods function, and the network path sends a FunctionId request
 * and reads a reply whose first element is the status. The status from either path then goes to
 * PsuException.TestReturnCode, and network exchanges hold a lock on the manager so that each
 * request meets its own reply on the shared Stream.
 */
using System;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Obnotra.Lxi.Communication;
using Obnotra.Lxi.Pi743.Interop;

namespace Obnotra.Lxi.Pi743
{
    /// <summary>
    /// PsuDeviceManager class includes properties and methods to manage PSU cards
    /// </summary>
    public sealed class PsuDeviceManager : DeviceManager
    {
        #region Constants

        /// <summary>
        /// Starting size of the bus and device arrays handed to FindInstruments; LoadCards grows
        /// both arrays when more cards than this are reported.
        /// </summary>
        private const UInt32 MAX_NUMBER_OF_CARDS = 100;

        #endregion

        #region Fields

        /// <summary>
        /// Bus numbers of the found cards, kept index-aligned with devices: entry i of both arrays
        /// describes the same card, which becomes card number i + 1.
        /// </summary>
        private UInt32[] buses;
        /// <summary>
        /// Device numbers, paired by index with buses.
        /// </summary>
        private UInt32[] devices;
        /// <summary>
        /// Count reported by the most recent FindInstruments call in LoadCards; it can be larger
        /// than the arrays until they are resized.
        /// </summary>
        private UInt32 cardcount = 0;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when warning is detected
        /// </summary> 
        public event System.EventHandler<WarningEventArgs> CheckWarning;
        
        /// <summary>
        /// Raises the <see cref="CheckWarning"/> event
        /// </summary>
        internal void NotifyAboutWarning(object sender, WarningEventArgs e)
        {
            // The null-conditional call makes this a no-op when nothing is subscribed; the
            // caller's sender is passed through rather than being replaced by this manager.
            this.CheckWarning?.Invoke(sender, e);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads Pi743 cards from system
        /// </summary>
        private void LoadCards()
        {
            // Allocate memory
            buses = new UInt32[MAX_NUMBER_OF_CARDS];
            // Both arrays are recreated on each LoadCards call, so bus and device numbers from an
            // earlier enumeration are not carried over.
            devices = new UInt32[MAX_NUMBER_OF_CARDS];
            
            // On the local bus the native call fills the caller's arrays in place. Over the
            // network only the entries that fit the arrays are copied in.
            FindInstruments(buses, devices, out cardcount);

            if (cardcount > MAX_NUMBER_OF_CARDS)
            {
                // FindInstruments may report more cards than the 100 slots allocated; the arrays
                // are grown to the reported count and filled again, so the loop below reads every
                // card.
                Array.Resize<UInt32>(ref buses, (int)cardcount);
                // Array.Resize keeps the first 100 entries and appends zeroes up to the new
                // length, so both arrays end up with the same size.
                Array.Resize<UInt32>(ref devices, (int)cardcount);
                // Worked case: a first report of 130 cards grows both arrays from 100 to 130
                // entries, and this repeat call fills them again at that size.
                FindInstruments(buses, devices, out cardcount);
            }

            // cardcount is unsigned and i is int, so C# widens both to long for the comparison;
            // when zero cards are found the body never runs and CardList gains nothing.
            for (int i = 0; i < cardcount; i++)
            {
                // Each card is built inside its own try, so a failure on one card is kept apart
                // from the cards before and after it.
                try
                {
                    // Card numbers are one-based: the card at array index 0 is created with number
                    // 1, and the card at index 4 gets number 5.
                    CardList.Add(new PsuCard(this, (int)buses[i], (int)devices[i], i + 1));
                }
                catch (Exception E)
                {
                    //Add the bus and device to the exception data so the developer knows which one caused the error
                    if (E.Data != null)
                    {
                        // Exception.Data can be read-only for some exception types. In that case
                        // the bus and device are not attached, and the exception is reported as it
                        // was thrown.
                        if (!E.Data.IsReadOnly)
                        {
                            // The bus and device are stored as UInt32 under the keys "bus" and
                            // "device", so a handler can tell which array entry failed.
                            E.Data.Add("bus", buses[i]);
                            E.Data.Add("device", devices[i]);
                        }
                    }

                    // The exception goes to OnLoadCardsException instead of being rethrown here,
                    // so the loop moves on to the next card once that call returns.
                    OnLoadCardsException(E);
                }
            }
        }

        /// <summary>
        /// Initialize DeviceManager
        /// </summary>
        private void initialize()
        {
            //Loads all available cards
            LoadCards();

            // The try exists only to absorb KeyNotFoundException. When the resource data has no
            // bus or device entry, initialize ends after LoadCards with every card loaded and none
            // opened.
            try
            {
                //if resource was provided and is in format SD Bus Dev Fun, we are searching for card defined by SD Bus Dev
                int Bus = int.Parse(Data["bus"].ToString(), CultureInfo.CurrentCulture);
                // Both values are parsed with the current culture. A non-numeric entry raises
                // FormatException, and the catch below does not take that exception.
                int Device = int.Parse(Data["device"].ToString(), CultureInfo.CurrentCulture);

                // The cards are searched in CardList order, and only the first card whose bus and
                // device both match is opened.
                foreach (PsuCard Card in this.Cards)
                {
                    // Card.Info is cast to PsuCardInfo to read Bus and Device; an Info of any
                    // other type would throw InvalidCastException at this cast.
                    if (((PsuCardInfo)Card.Info).Bus == Bus
                        && ((PsuCardInfo)Card.Info).Device == Device)
                    {
                        // Exclusive access is requested for the matched card. Returning at once
                        // means the throw below is reached only when no card matched.
                        Card.Open(AccessType.AccessExclusive);
                        return;
                    }
                }

                // Reached when the resource names a bus and device pair that no loaded card has,
                // for example bus 5 device 3 when every card sits on bus 4.
                throw new PsuException(PsuErrorCode.InvalidResource);


            }
            catch (KeyNotFoundException)
            {

            }

        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PsuDeviceManager" /> class.
        /// </summary>
        public PsuDeviceManager()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PsuDeviceManager" /> class.
        /// </summary>
        /// <param name="resource">The resource.</param>
        public PsuDeviceManager(string resource)
            : base(resource)
        {
            //Loads all available cards
            initialize();
        }

        /// <summary>
        /// PsuDeviceManager constructor for Ethernet-connected cards.
        /// </summary>
        /// <param name="resource">Network URL or IP Address for connected device</param>
        /// <param name="connect">true for connection initialization</param>
        public PsuDeviceManager(string resource, bool connect)
            : base(resource, connect)
        {
            // With connect false the base class only records the resource and no cards are loaded;
            // a later Connect call runs initialize.
            if (connect)
            {
                //Loads all available cards
                initialize();
            }
        }

        /// <summary>
        /// PsuDeviceManager constructor for Ethernet-connected cards.
        /// </summary>
        /// <param name="resource">Network URL or IP Address for connected device</param>
        /// <param name="echoPort">The echo port.</param>
        public PsuDeviceManager(string resource, int echoPort)
            : base(resource, echoPort)
        {
            //Loads all available cards
            initialize();
        }

        /// <summary>
        /// PsuDeviceManager constructor for Ethernet-connected cards.
        /// </summary>
        /// <param name="resource">Network URL or IP Address for connected device</param>
        /// <param name="echoPort">The echo port.</param>
        /// <param name="connect">true for connection initialization</param>
        public PsuDeviceManager(string resource, int echoPort, bool connect)
            : base(resource, echoPort, connect)
        {
            // initialize runs only when connect is true, as in the other constructors that take
            // the connect flag.
            if (connect)
            {
                //Loads all available cards
                initialize();
            }
        }

        /// <summary>
        /// PsuDeviceManager constructor for Ethernet-connected cards.
        /// </summary>
        /// <param name="resource">URL or IP Address for connected device</param>
        /// <param name="echoPort">The echo port.</param>
        /// <param name="rpcPort">The rpc port.</param>
        public PsuDeviceManager(string resource, int echoPort, int rpcPort)
            : base(resource, echoPort, rpcPort)
        {
            //Loads all available cards
            initialize();
        }

        /// <summary>
        /// PsuDeviceManager constructor for Ethernet-connected cards.
        /// </summary>
        /// <param name="resource">URL or IP Address for connected device</param>
        /// <param name="echoPort">The echo port.</param>
        /// <param name="rpcPort">The rpc port.</param>
        /// <param name="connect">true for connection initialization</param>
        public PsuDeviceManager(string resource, int echoPort, int rpcPort, bool connect)
            : base(resource, echoPort, rpcPort, connect)
        {
            // Skipping initialize here leaves CardList unfilled until one of the Connect overloads
            // is called.
            if (connect)
            {
                //Loads all available cards
                initialize();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PsuDeviceManager" /> class.
        /// </summary>
        /// <param name="devInfo">The dev info.</param>
        public PsuDeviceManager(DeviceInfo devInfo)
            : base(devInfo)
        {
            //Loads all available cards
            initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PsuDeviceManager" /> class.
        /// </summary>
        /// <param name="devInfo">The dev info.</param>
        /// <param name="connect">true for connection initialization</param>
        public PsuDeviceManager(DeviceInfo devInfo, bool connect)
            : base(devInfo, connect)
        {
            // Same rule as the other connect-flag constructors: cards are enumerated and a
            // resource card opened only when connect is true.
            if (connect)
            {
                //Loads all available cards
                initialize();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Connects the specified instrument. Must be of the type PI743
        /// </summary>       
        /// <exception cref="NotSupportedException">In case of incorrect instrument type</exception>
        /// <exception cref="InstrumentNotFoundException">Device not found</exception>
        /// <exception cref="ArgumentNullException">IpAddress or hostname is missing</exception>
        /// <exception cref="ArgumentException">Resource is missing, or parameters are not correct</exception>
        /// <exception cref="ArgumentNullException">Devinfo is not initialized correctly with IpAdress or hostname</exception>
        public override void Connect()
        {
            // initialize comes after base.Connect so that card enumeration uses the connection
            // just made; if base.Connect throws, initialize is not reached.
            base.Connect();
            //Loads all available cards
            initialize();
        }
        
        /// <summary>
        /// Connects to the instrument specified by the supplied device information structure. Must be of the type PI743
        /// </summary>
        /// <param name="devInfo">Structure containing resource to connect to, and optional echo and rpc ports</param>        
        /// <exception cref="NotSupportedException">In case of incorrect instrument type</exception>
        /// <exception cref="InstrumentNotFoundException">Device not found</exception>
        /// <exception cref="ArgumentNullException">IpAddress or hostname is missing</exception>
        /// <exception cref="ArgumentException">Resource is missing, or parameters are not correct</exception>
        /// <exception cref="ArgumentNullException">Devinfo is not initialized correctly with IpAdress or hostname</exception>
        public override void Connect(DeviceInfo devInfo)
        {
            // The device information is handed to the base class first, and cards are enumerated
            // only once that call returns.
            base.Connect(devInfo);
            //Loads all available cards
            initialize();
        }

        /// <summary>
        /// Connects the specified resource. Must be of the type PI743.
        /// </summary>
        /// <param name="resource">Device resource to connect to</param>
        /// <exception cref="NotSupportedException">In case of incorrect instrument type</exception>
        /// <exception cref="InstrumentNotFoundException">Device not found</exception>
        /// <exception cref="ArgumentNullException">IpAddress or hostname is missing</exception>
        /// <exception cref="ArgumentException">Resource is missing, or parameters are not correct</exception>
        /// <exception cref="ArgumentNullException">Devinfo is not initialized correctly with IpAdress or hostname</exception>
        public override void Connect(string resource)
        {
            // As in the other overloads, card loading and the optional exclusive open run only
            // after the base connection succeeds.
            base.Connect(resource);
            //Loads all available cards
            initialize();
        }

        /// <summary>
        /// Connects the specified resource. Must be of the type PI743
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="echoPort">The echo port.</param>   
        /// <exception cref="NotSupportedException">In case of incorrect instrument type</exception>
        /// <exception cref="InstrumentNotFoundException">Device not found</exception>
        /// <exception cref="ArgumentNullException">IpAddress or hostname is missing</exception>
        /// <exception cref="ArgumentException">Resource is missing, or parameters are not correct</exception>
        /// <exception cref="ArgumentNullException">Devinfo is not initialized correctly with IpAdress or hostname</exception>
        public override void Connect(string resource, int echoPort)
        {
            // The echo port goes to the base class; this class adds only the card loading that
            // follows.
            base.Connect(resource, echoPort);
            //Loads all available cards
            initialize();
        }

        /// <summary>
        /// Connects the specified resource. Must be of the type PI743
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="echoPort">The echo port.</param>
        /// <param name="rpcPort">The rpc port.</param>     
        /// <exception cref="NotSupportedException">In case of incorrect instrument type</exception>
        /// <exception cref="InstrumentNotFoundException">Device not found</exception>
        /// <exception cref="ArgumentNullException">IpAddress or hostname is missing</exception>
        /// <exception cref="ArgumentException">Resource is missing, or parameters are not correct</exception>
        /// <exception cref="ArgumentNullException">Devinfo is not initialized correctly with IpAdress or hostname</exception>
        public override void Connect(string resource, int echoPort, int rpcPort)
        {
            // Both ports go to the base class, and initialize then loads cards through the
            // connection it set up.
            base.Connect(resource, echoPort, rpcPort);
            //Loads all available cards
            initialize();
        }
        
        /// <summary>
        /// Disconnects device manager
        /// </summary>
        public override void Disconnect()
        {
            // Only forwards to the base class; the bus and device arrays and cardcount are left
            // unchanged.
            base.Disconnect();
        }

        /// <summary>
        /// This method raises the <see cref="DeviceManager.LoadCardsException"/> event
        /// Child classes can override this method to provide clean and consistent notification.
        /// </summary>        
        /// <param name="exception">The exception.</param>
        protected override void OnLoadCardsException(Exception exception)
        {
            // Adds nothing to the base behaviour; LoadCards calls this once for each card whose
            // PsuCard construction fails.
            base.OnLoadCardsException(exception);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets PsuCard at the specified index
        /// </summary>
        public PsuCard this[int index]
        {
            // The entry from Cards is cast to PsuCard, so an entry of any other card type throws
            // InvalidCastException.
            get { return (PsuCard)Cards[index]; }
        }

        #endregion

#pragma warning disable 1591

        #region API Methods

        /// <summary>
        /// Clears the card's over-current status. The network reply for this call carries only the
        /// status, so ReceiveMessage gets no expected types and returnVal holds just element 0.
        /// </summary>
        internal void ClearOverCurrentStatus(uint cardHandle)
        {            
            // Starting at STATUS_OK keeps status definitely assigned on both paths before the
            // final check.
            Int32 status = NativeMethods.STATUS_OK;

            // IsPxiDevice decides between the local driver call and a request over Stream, and
            // every API method below branches on it the same way.
            if (IsPxiDevice())
            {
                status = NativeMethods.ClearOverCurrentStatus(cardHandle);
            }
            else
            {
                // The lock stops another thread from sending its own request between this
                // SendMessage and ReceiveMessage, which would hand one caller the other's reply.
                lock (this)
                {
                    Stream.SendMessage(FunctionId.ClearOverCurrentStatus, cardHandle);
                    Object[] returnVal = Stream.ReceiveMessage();
                    // The (int) cast unboxes element 0. The element must be a boxed Int32, because
                    // unboxing any other boxed type throws InvalidCastException.
                    status = (int)returnVal[0];
                }
            }
            
            // Statuses from the driver and from the chassis are checked by the same call, so both
            // paths report failures in the same way.
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Same shape as ClearOverCurrentStatus, but it uses FunctionId.ClearTriggerStatus and
        /// works on the status that GetTriggerStatus reads.
        /// </summary>
        internal void ClearTriggerStatus(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.ClearTriggerStatus(cardHandle);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.ClearTriggerStatus, cardHandle);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            // The card handle goes to the check together with the status, so a failure can be tied
            // to this card.
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Closes the card handle on the driver or the chassis. The handle is still passed to the
        /// status check afterwards.
        /// </summary>
        internal void Close(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.Close(cardHandle);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.Close, cardHandle);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Puts the text for statusCode into errorMsg. Over the network only the buffer's capacity
        /// is sent, and the returned string is appended after any text already in errorMsg.
        /// </summary>
        internal void ErrorMessage(uint cardHandle, Int32 statusCode, StringBuilder errorMsg)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.ErrorMessage(cardHandle, statusCode, errorMsg);
            }
            else
            {
                lock (this)
                {
                    // Capacity, not Length, tells the chassis how much text the caller's buffer
                    // was sized for; an empty StringBuilder created with capacity 256 sends 256.
                    Stream.SendMessage(FunctionId.ErrorMessage, cardHandle, statusCode, errorMsg.Capacity);
                    // typeof(String) asks ReceiveMessage to decode one string after the status.
                    Object[] returnVal = Stream.ReceiveMessage(typeof(String));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        // The text is appended only on success, so after a failing status errorMsg
                        // keeps whatever it held before.
                        errorMsg.Append((String)returnVal[1]);
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Returns the card's address counter. Each getter starts its result at zero, passes the
        /// expected reply types to ReceiveMessage, and copies element 1 only when element 0 is
        /// STATUS_OK.
        /// </summary>
        internal uint GetAddressCounter(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            uint addressCounter = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.GetAddressCounter(cardHandle, out addressCounter);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetAddressCounter, cardHandle);
                    // typeof(uint) tells ReceiveMessage how to decode the single value after the
                    // status, so returnVal has two elements.
                    returnVal = Stream.ReceiveMessage(typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        // Unboxing here requires a boxed UInt32; a reply decoded as any other type
                        // would throw InvalidCastException.
                        addressCounter = (uint)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            // The value is returned only after the status check; after a failed network call it is
            // still the initial zero.
            return addressCounter;
        }

        /// <summary>
        /// Reads the divider that SetClockDivider writes, using the same reply shape as
        /// GetAddressCounter but its own FunctionId.
        /// </summary>
        internal uint GetClockDivider(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            uint clockDivider = 0;

            if (IsPxiDevice())
            {
                // The driver writes the divider straight into the local variable through the out
                // parameter.
                status = NativeMethods.GetClockDivider(cardHandle, out clockDivider);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetClockDivider, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        clockDivider = (uint)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return clockDivider;
        }

        /// <summary>
        /// Returns the measured output current as a double; over the network one double is decoded
        /// after the status.
        /// </summary>
        internal double GetMeasuredOutputCurrent(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            double current = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.GetMeasuredOutputCurrent(cardHandle, out current);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetMeasuredOutputCurrent, cardHandle);
                    // The reply's second element is a double here, so the (double) unboxing below
                    // matches it.
                    returnVal = Stream.ReceiveMessage(typeof(double));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        current = (double)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return current;
        }

        /// <summary>
        /// Same pattern as GetMeasuredOutputCurrent, but it sends
        /// FunctionId.GetMeasuredOutputVoltage.
        /// </summary>
        internal double GetMeasuredOutputVoltage(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            double voltage = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.GetMeasuredOutputVoltage(cardHandle, out voltage);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetMeasuredOutputVoltage, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(double));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        voltage = (double)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return voltage;
        }

        /// <summary>
        /// Reads voltage, current, power and connection in one exchange instead of four separate
        /// calls.
        /// </summary>
        internal void GetOutputAll(
            uint cardHandle,
            out double voltage,
            out double current,
            out double power,
            out uint connection)
        {
            Int32 status = NativeMethods.STATUS_OK;            

            // Every out parameter is set to zero first. The network path assigns them only on
            // success, and C# needs each out parameter assigned before the method returns.
            voltage = 0;
            current = 0;
            power = 0;
            connection = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.GetOutputAll(cardHandle, out voltage, out current, out power, out connection);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetOutputAll, cardHandle);
                    // Reply layout: status, then voltage, current and power as doubles and
                    // connection as a uint, read back from indices 1 to 4 in that order.
                    Object[] returnVal = Stream.ReceiveMessage(typeof(double), typeof(double), typeof(double), typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        voltage = (double)returnVal[1];
                        current = (double)returnVal[2];
                        power = (double)returnVal[3];
                        connection = (uint)returnVal[4];
                    }
                }
            }
            // The connection is returned as a raw uint here, while GetOutputConnection casts the
            // same kind of value to ConnectionStatus.
            PsuException.TestReturnCode(status, this, cardHandle);            
        }

        /// <summary>
        /// Returns the output current limit as one double after the status, the same shape as
        /// GetMeasuredOutputCurrent.
        /// </summary>
        internal double GetOutputCurrentLimit(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            double current = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.GetOutputCurrentLimit(cardHandle, out current);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetOutputCurrentLimit, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(double));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        current = (double)returnVal[1];
                    }
                }
            }
            // After a failed network call, current stays at the zero it started with.
            PsuException.TestReturnCode(status, this, cardHandle);
            return current;
        }

        /// <summary>
        /// Uses FunctionId.GetOutputVoltage, a request separate from GetMeasuredOutputVoltage, and
        /// decodes one double.
        /// </summary>
        internal double GetOutputVoltage(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            double voltage = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.GetOutputVoltage(cardHandle, out voltage);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetOutputVoltage, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(double));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        voltage = (double)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return voltage;
        }

        /// <summary>
        /// Reads the output connection as a uint and converts it to ConnectionStatus.
        /// </summary>
        internal ConnectionStatus GetOutputConnection(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            uint connection = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.GetOutputConnection(cardHandle, out connection);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetOutputConnection, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        connection = (uint)returnVal[1];
                    }
                }
            }

            PsuException.TestReturnCode(status, this, cardHandle);
            // An enum cast does not check its value, so a code with no ConnectionStatus member
            // comes back as that number instead of failing.
            return (ConnectionStatus)connection;
        }

        /// <summary>
        /// Reads the over-current state as a uint and converts it to OvercurrentStatus;
        /// ClearOverCurrentStatus is the matching clear request.
        /// </summary>
        internal OvercurrentStatus GetOverCurrentStatus(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            uint overCurrent = 0;


            if (IsPxiDevice())
            {
                status = NativeMethods.GetOverCurrentStatus(cardHandle, out overCurrent);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetOverCurrentStatus, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        overCurrent = (uint)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            // As with the other enum getters, the cast accepts any uint, including values with no
            // named member.
            return (OvercurrentStatus)overCurrent;
        }

        /// <summary>
        /// Reads the power supply state as a uint and converts it to PowerSupplyStatus;
        /// SetPowerSupplyStatus writes a raw uint.
        /// </summary>
        internal PowerSupplyStatus GetPowerSupplyStatus(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            uint powerStatus = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.GetPowerSupplyStatus(cardHandle, out powerStatus);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetPowerSupplyStatus, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        powerStatus = (uint)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            // A failed network call leaves powerStatus at 0, which becomes the PowerSupplyStatus
            // value for 0.
            return (PowerSupplyStatus)powerStatus;
        }

        /// <summary>
        /// Reads all four trigger settings as uints and converts them to their enum types only
        /// after the status check.
        /// </summary>
        internal void GetTrigger(uint cardHandle, out TriggerSource source, out TriggerAction action, out TriggerLevel level, out TriggerMode mode)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            uint src = 0;
            uint act = 0;
            uint lev = 0;
            uint mod = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.GetTrigger(cardHandle, out src, out act, out lev, out mod);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetTrigger, cardHandle);
                    // Four uint values follow the status in source, action, level, mode order, the
                    // same order SetTrigger sends them.
                    returnVal = Stream.ReceiveMessage(typeof(uint), typeof(uint), typeof(uint), typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        src = (uint)returnVal[1];
                        act = (uint)returnVal[2];
                        lev = (uint)returnVal[3];
                        mod = (uint)returnVal[4];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            // The out parameters are set after the check; after a failed network call all four
            // hold the enum value for 0.
            source = (TriggerSource)src;
            action = (TriggerAction)act;
            level = (TriggerLevel)lev;
            mode = (TriggerMode)mod;
        }

        /// <summary>
        /// Returns the trigger current that SetTriggerCurrent writes, decoded as one double after
        /// the status.
        /// </summary>
        internal double GetTriggerCurrent(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            double current = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.GetTriggerCurrent(cardHandle, out current);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetTriggerCurrent, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(double));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        current = (double)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return current;
        }

        /// <summary>
        /// Returns the trigger status as a raw uint with no enum conversion; ClearTriggerStatus is
        /// its clearing counterpart.
        /// </summary>
        internal uint GetTriggerStatus(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            uint triggerstatus = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.GetTriggerStatus(cardHandle, out triggerstatus);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetTriggerStatus, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        triggerstatus = (uint)returnVal[1];
                    }
                }
            }                       
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return triggerstatus;
        }

        /// <summary>
        /// Opens a card by resource string and hands its handle back through cardHandle.
        /// </summary>
        internal void Init(string resource, bool IDQuery, bool reset, out Int32 cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            cardHandle = 0;

            // The driver takes the two flags as ushort 0 or 1 (true gives 1, false gives 0), while
            // the network request sends the bools unchanged.
            ushort idq = (ushort)(IDQuery ? 1 : 0);
            ushort rst = (ushort)(reset ? 1 : 0);

            if (IsPxiDevice())
            {
                status = NativeMethods.Init(resource, idq, rst, out cardHandle);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.Init, resource, IDQuery, reset);
                    // The handle comes back as an Int32 to match the out parameter, although the
                    // other methods take card handles as uint.
                    Object[] returnVal = Stream.ReceiveMessage(typeof(Int32));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        cardHandle = (int)returnVal[1];
                    }
                }
            }

            // cardHandle is cast to uint for the check; a failed network call leaves it at 0.
            PsuException.TestReturnCode(status, this, (uint)cardHandle);
        }

        /// <summary>
        /// Returns the trigger voltage that SetTriggerVoltage writes, with the same one-double
        /// reply as GetTriggerCurrent.
        /// </summary>
        internal double GetTriggerVoltage(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            double voltage = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.GetTriggerVoltage(cardHandle, out voltage);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.GetTriggerVoltage, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(double));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        voltage = (double)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return voltage;
        }

        /// <summary>
        /// Runs a memory test and reports up to logSize logged errors. The arrays are ref because
        /// the network path replaces them with the received arrays, while the local path passes the
        /// caller's arrays to the driver.
        /// </summary>
        internal void MemoryTest(uint cardHandle, uint logSize, ref uint[] errorAddress, ref uint[] errorData, ref uint[] expectedData, ref uint foundErrors)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;

            if (IsPxiDevice())
            {
                // Locally the driver gets the caller's three arrays and logSize, and foundErrors
                // is passed by ref.
                status = NativeMethods.MemoryTest(cardHandle, logSize, errorAddress, errorData, expectedData, ref foundErrors);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.MemoryTest, cardHandle, logSize);
                    // Reply: three uint arrays in errorAddress, errorData, expectedData order,
                    // followed by the found-error count.
                    returnVal = Stream.ReceiveMessage(typeof(uint[]), typeof(uint[]), typeof(uint[]), typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        // The array references are swapped, not copied into, so after a network
                        // call the caller sees the lengths of the received arrays.
                        errorAddress = (uint[])returnVal[1];
                        errorData = (uint[])returnVal[2];
                        expectedData = (uint[])returnVal[3];
                        foundErrors = (uint)returnVal[4];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Reads captured current samples into current. The array is ref because the network path
        /// swaps in the received array.
        /// </summary>
        internal void ReadCapturedCurrent(uint cardHandle, uint count, ref double[] current)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;

            if (IsPxiDevice())
            {
                // Locally the driver gets the caller's array together with count.
                status = NativeMethods.ReadCapturedCurrent(cardHandle, current, count);
            }
            else
            {
                lock (this)
                {
                    // Over the network the requested size is current.Length and count is not sent;
                    // for a 500-element array the chassis is asked for 500 values.
                    Stream.SendMessage(FunctionId.ReadCapturedCurrent, cardHandle, current.Length);
                    returnVal = Stream.ReceiveMessage(typeof(double[]));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        // The received array replaces the caller's reference through ref, so its
                        // length is whatever the reply carried.
                        current = (double[])returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Voltage counterpart of ReadCapturedCurrent, with the same split between count on the
        /// local path and array length on the network path.
        /// </summary>
        internal void ReadCapturedVoltage(uint cardHandle, uint count, ref double[] voltage)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;

            if (IsPxiDevice())
            {
                status = NativeMethods.ReadCapturedVoltage(cardHandle, voltage, count);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.ReadCapturedVoltage, cardHandle, voltage.Length);
                    returnVal = Stream.ReceiveMessage(typeof(double[]));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        // After a successful network call the caller's variable points at the
                        // received array, not at the array passed in.
                        voltage = (double[])returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Reads the current calibration set as two doubles and two uints, the same four values
        /// StoreCurrentCalValues takes.
        /// </summary>
        internal void ReadCurrentCalValues(uint cardHandle, out double offsetcdac, out double gaincdac, out uint offsetcodecadc, out uint gaincodecadc)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;

            // Zeroing all four out parameters keeps them assigned on the network failure path,
            // where nothing else sets them.
            offsetcdac = 0;
            gaincdac = 0;
            offsetcodecadc = 0;
            gaincodecadc = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.ReadCurrentCalValues(cardHandle, out offsetcdac, out gaincdac, out offsetcodecadc, out gaincodecadc);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.ReadCurrentCalValues, cardHandle);
                    // Reply order is double, double, uint, uint, and it must line up with the four
                    // (double) and (uint) unboxings below.
                    returnVal = Stream.ReceiveMessage(typeof(double), typeof(double), typeof(uint), typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        offsetcdac = (double)returnVal[1];
                        gaincdac = (double)returnVal[2];
                        offsetcodecadc = (uint)returnVal[3];
                        gaincodecadc = (uint)returnVal[4];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Returns the ID as a uint; WriteID is the matching write request.
        /// </summary>
        internal uint ReadID(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            uint otpNumber = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.ReadID(cardHandle, out otpNumber);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.ReadID, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        otpNumber = (uint)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return otpNumber;
        }

        /// <summary>
        /// Returns the maximum power value as a double; WriteMaximumPower is the matching write
        /// request.
        /// </summary>
        internal double ReadMaximumPower(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            double power = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.ReadMaximumPower(cardHandle, out power);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.ReadMaximumPower, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(double));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        power = (double)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return power;
        }

        /// <summary>
        /// Voltage counterpart of ReadCurrentCalValues, with the same four-value reply layout and
        /// the same zeroing first.
        /// </summary>
        internal void ReadVoltageCalValues(uint cardHandle, out double offsetvdac, out double gainvdac, out uint offsetcodevadc, out uint gaincodevadc)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;

            offsetvdac = 0;
            gainvdac = 0;
            offsetcodevadc = 0;
            gaincodevadc = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.ReadVoltageCalValues(cardHandle, out offsetvdac, out gainvdac, out offsetcodevadc, out gaincodevadc);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.ReadVoltageCalValues, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(double), typeof(double), typeof(uint), typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        offsetvdac = (double)returnVal[1];
                        gainvdac = (double)returnVal[2];
                        offsetcodevadc = (uint)returnVal[3];
                        gaincodevadc = (uint)returnVal[4];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Resets the card; both paths return only a status.
        /// </summary>
        internal void Reset(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.Reset(cardHandle);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.Reset, cardHandle);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Runs the card's self-test, sets testResult, and appends any message to errorMessage.
        /// </summary>
        internal void SelfTest(uint cardHandle, out bool testResult, StringBuilder errorMessage)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Int32 result = 0;
            Object[] returnVal;

            // testResult starts as false, so a failed network exchange leaves it reporting a
            // failed test.
            testResult = false;           

            // errorMessage is checked before either path runs, so a null buffer never reaches the
            // driver or the chassis.
            if (null == errorMessage) { throw new ArgumentNullException("errorMessage");  }
            
            if (IsPxiDevice())
            {
                // The driver answers 0 for a passed self-test.
                status = NativeMethods.SelfTest(cardHandle, out result, errorMessage);
                testResult = (result == 0);
            }
            else
            {
                lock (this)
                {
                    // Only the buffer capacity is sent, and on success the reply's bool and text
                    // are used.
                    Stream.SendMessage(FunctionId.SelfTest, cardHandle, errorMessage.Capacity);
                    returnVal = Stream.ReceiveMessage(typeof(bool), typeof(string));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        // The chassis gives pass or fail directly as a bool, so the local
                        // 0-means-pass conversion is not needed here.
                        testResult = (bool)returnVal[1];
                        errorMessage.Append((String)returnVal[2]);
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Writes the address counter that GetAddressCounter reads; the reply is the status only.
        /// </summary>
        internal void SetAddressCounter(uint cardHandle, uint addresscounter)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.SetAddressCounter(cardHandle, addresscounter);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.SetAddressCounter, cardHandle, addresscounter);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Writes the divider that GetClockDivider reads, forwarded unchanged on both paths.
        /// </summary>
        internal void SetClockDivider(uint cardHandle, uint divider)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.SetClockDivider(cardHandle, divider);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.SetClockDivider, cardHandle, divider);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Sets voltage, current, power and connection in one request; the network message carries
        /// them in parameter order after the handle.
        /// </summary>
        internal void SetOutputAll(
            uint cardHandle,
            double voltage,
            double current,
            double power,
            uint connection)
        {
            Int32 status = NativeMethods.STATUS_OK;            
            
            if (IsPxiDevice())
            {
                status = NativeMethods.SetOutputAll(cardHandle, voltage, current, power, connection);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.SetOutputAll, cardHandle, voltage, current, power, connection);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];                    
                }
            }
            PsuException.TestReturnCode(status, this, cardHandle);            
        }

        /// <summary>
        /// Takes connection as a raw uint, while GetOutputConnection returns a ConnectionStatus.
        /// </summary>
        internal void SetOutputConnection(uint cardHandle, uint connection)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.SetOutputConnection(cardHandle, connection);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.SetOutputConnection, cardHandle, connection);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Sends the current limit as a double with no range check in this method.
        /// </summary>
        internal void SetOutputCurrentLimit(uint cardHandle, double current)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.SetOutputCurrentLimit(cardHandle, current);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.SetOutputCurrentLimit, cardHandle, current);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Sends the output voltage as a double, unchanged, on either path.
        /// </summary>
        internal void SetOutputVoltage(uint cardHandle, double voltage)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.SetOutputVoltage(cardHandle, voltage);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.SetOutputVoltage, cardHandle, voltage);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Takes the power supply status as a raw uint, while GetPowerSupplyStatus returns the
        /// PowerSupplyStatus enum.
        /// </summary>
        internal void SetPowerSupplyStatus(uint cardHandle, uint psstatus)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.SetPowerSupplyStatus(cardHandle, psstatus);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.SetPowerSupplyStatus, cardHandle, psstatus);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Sends a software trigger request that carries nothing beyond the card handle.
        /// </summary>
        internal void SetSoftwareTrigger(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.SetSoftwareTrigger(cardHandle);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.SetSoftwareTrigger, cardHandle);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Each enum is cast to uint for both paths, in source, action, level, mode order, the
        /// order GetTrigger reads them back.
        /// </summary>
        internal void SetTrigger(uint cardHandle, TriggerSource source, TriggerAction action, TriggerLevel level, TriggerMode mode)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.SetTrigger(cardHandle, (uint)source, (uint)action, (uint)level, (uint)mode);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.SetTrigger, cardHandle, (uint)source, (uint)action, (uint)level, (uint)mode);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Writes the value that GetTriggerCurrent reads back, as a double.
        /// </summary>
        internal void SetTriggerCurrent(uint cardHandle, double current)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.SetTriggerCurrent(cardHandle, current);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.SetTriggerCurrent, cardHandle, current);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Writes the value that GetTriggerVoltage reads back, as a double.
        /// </summary>
        internal void SetTriggerVoltage(uint cardHandle, double voltage)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.SetTriggerVoltage(cardHandle, voltage);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.SetTriggerVoltage, cardHandle, voltage);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Stores the four current calibration values in the order ReadCurrentCalValues returns
        /// them: two doubles, then two uint codes.
        /// </summary>
        internal void StoreCurrentCalValues(uint cardHandle, double offsetcdac, double gaincdac, uint offsetcode, uint gaincode)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.StoreCurrentCalValues(cardHandle, offsetcdac, gaincdac, offsetcode, gaincode);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.StoreCurrentCalValues, cardHandle, offsetcdac, gaincdac, offsetcode, gaincode);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Voltage counterpart of StoreCurrentCalValues, with the same argument order.
        /// </summary>
        internal void StoreVoltageCalValues(uint cardHandle, double offsetvdac, double gainvdac, uint offsetcode, uint gaincode)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.StoreVoltageCalValues(cardHandle, offsetvdac, gainvdac, offsetcode, gaincode);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.StoreVoltageCalValues, cardHandle, offsetvdac, gainvdac, offsetcode, gaincode);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// timeout is passed on unchanged. While the network call is pending, the lock holds back
        /// every other network request made through this manager.
        /// </summary>
        internal void WaitForStabilized(uint cardHandle, uint timeout)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.WaitForStabilized(cardHandle, timeout);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.WaitForStabilized, cardHandle, timeout);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Writes the value that ReadMaximumPower returns, as a double.
        /// </summary>
        internal void WriteMaximumPower(uint cardHandle, double power)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.WriteMaximumPower(cardHandle, power);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.WriteMaximumPower, cardHandle, power);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Enumerates cards into the caller's two arrays and reports the total in count; LoadCards
        /// is its caller in this class.
        /// </summary>
        internal void FindInstruments(UInt32[] buslist, UInt32[] devicelist, out UInt32 count)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;

            // count starts at 0, so a failed network call reports no cards.
            count = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.FindInstruments(buslist, devicelist, ref count);
            }
            else
            {
                lock (this)
                {
                    // Only the two array lengths are sent, telling the chassis how many entries
                    // each array can take.
                    Stream.SendMessage(FunctionId.FindInstruments, buslist.Length, devicelist.Length);
                    returnVal = Stream.ReceiveMessage(typeof(UInt32[]), typeof(UInt32[]), typeof(UInt32));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        // The chassis returns no more entries than the arrays hold, and the count
                        // of all the cards, which may be larger.
                        count = (uint)returnVal[3];
                        // Worked case: with 100-slot arrays and 130 cards on the chassis, count
                        // becomes 130 while only 100 entries of each array are filled.
                        Array.Copy((UInt32[])returnVal[1], buslist, Math.Min(count, (uint)buslist.Length));
                        Array.Copy((UInt32[])returnVal[2], devicelist, Math.Min(count, (uint)devicelist.Length));
                    }
                }
            }
            
            // Enumeration has no card handle yet, so the check is made with the manager alone.
            PsuException.TestReturnCode(status, this);
        }

        /// <summary>
        /// Appends one resource string to each entry of rsrclist. Every entry must already be a
        /// StringBuilder, and its Capacity sets the buffer size used on the local path.
        /// </summary>
        internal void FindInstrumentsRscs(ref StringBuilder[] rsrclist)
        {
            Int32 status = NativeMethods.STATUS_OK;
            
            if (IsPxiDevice())
            {
                // One unmanaged buffer per StringBuilder, so the pointer array passed to the
                // driver has rsrclist.Length entries.
                IntPtr[] buffers = new IntPtr[rsrclist.Length];

                try
                {
                    for (int i = 0; i < buffers.Length; i++)
                    {
                        // Capacity + 1 bytes leaves room for the terminating zero of an ANSI
                        // string; a capacity of 16 gives a 17-byte buffer.
                        buffers[i] = Marshal.AllocHGlobal(rsrclist[i].Capacity + 1);
                        // Writing a zero byte first makes each buffer an empty string, so an entry
                        // the driver leaves untouched reads back as empty text.
                        Marshal.WriteByte(buffers[i], 0);
                    }

                    status = NativeMethods.FindInstrumentsRscs(buffers);

                    for (int i = 0; i < buffers.Length; i++)
                    {
                        // PtrToStringAnsi reads up to the first zero byte, and the text is
                        // appended after anything the StringBuilder already held.
                        rsrclist[i].Append(Marshal.PtrToStringAnsi(buffers[i]));
                    }
                }
                finally
                {
                    // The finally frees the buffers even if the driver call or a read throws. A
                    // slot never allocated still holds IntPtr.Zero, and FreeHGlobal does nothing
                    // for it.
                    foreach (IntPtr buffer in buffers)
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
            }
            else
            {
                Object[] returnVal;

                lock (this)
                {
                    // The network request carries only the number of entries wanted, sent as a
                    // uint.
                    Stream.SendMessage(FunctionId.FindInstrumentsRsrc, (uint)rsrclist.Length);
                    returnVal = Stream.ReceiveMessage(typeof(string[]));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        string[] rs = (String[])returnVal[1];

                        // The loop follows the received array's length, so rsrclist needs at least
                        // as many entries as the chassis returns.
                        for (int i = 0; i < rs.Length; i++)
                        {
                            rsrclist[i].Append(rs[i]);
                        }
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this);
        }

        /// <summary>
        /// Reports whether the output has stabilized. The network path returns the received bool,
        /// while the local path turns the driver's Int32 into a bool.
        /// </summary>
        internal bool IsStabilized(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Int32 IsStable = 0;
            Object[] returnVal;
            bool stabilized = false;

            if (IsPxiDevice())
            {
                // The driver writes an Int32 flag, not a bool, through the out parameter.
                status = NativeMethods.IsStabilized(cardHandle, out IsStable);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.IsStabilized, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(bool));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        stabilized = (bool)returnVal[1];
                    }
                }

                PsuException.TestReturnCode(status, this, cardHandle);
                // Returning inside the else branch keeps the local conversion below from applying
                // to the network result.
                return stabilized;
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            // Any non-zero driver value counts as stabilized, and 0 means not stabilized.
            return IsStable != 0;
        }

        /// <summary>
        /// Writes a block of words to card memory; locally the word count comes from
        /// memoryData.Length, and over the network the array itself is sent.
        /// </summary>
        internal void WriteMemory(uint cardHandle, uint[] memoryData)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                // On this path memoryData.Length is read first, so a null array throws
                // NullReferenceException before the driver is called.
                status = NativeMethods.WriteMemory(cardHandle, memoryData, (uint)memoryData.Length);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.WriteMemory, cardHandle, memoryData);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Stores the id that ReadID returns; the network request uses FunctionId.WriteId.
        /// </summary>
        internal void WriteID(uint cardHandle, uint id)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.WriteID(cardHandle, id);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.WriteId, cardHandle, id);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Writes a raw data word to the current DAC; ReadCurrentDac reads the same setting back.
        /// </summary>
        internal void WriteCurrentDac(uint cardHandle, uint data)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.WriteCurrentDac(cardHandle, data);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.WriteCurrentDac, cardHandle, data);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Writes a raw data word to the output DAC; ReadOutputDac reads the same setting back.
        /// </summary>
        internal void WriteOutputDac(uint cardHandle, uint data)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.WriteOutputDac(cardHandle, data);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.WriteOutputDac, cardHandle, data);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Sends address and then data, the same order ReadEeprom uses for its address.
        /// </summary>
        internal void WriteEeprom(uint cardHandle, uint address, uint data)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.WriteEeprom(cardHandle, address, data);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.WriteEeprom, cardHandle, address, data);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// Sends offset and then data after the handle; ReadRegister takes the same offset.
        /// </summary>
        internal void WriteRegister(uint cardHandle, uint offset, uint data)
        {
            Int32 status = NativeMethods.STATUS_OK;

            if (IsPxiDevice())
            {
                status = NativeMethods.WriteRegister(cardHandle, offset, data);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.WriteRegister, cardHandle, offset, data);
                    Object[] returnVal = Stream.ReceiveMessage();
                    status = (int)returnVal[0];
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
        }

        /// <summary>
        /// select and averages go unchanged and in that order after the handle, and the reading
        /// comes back as a raw uint.
        /// </summary>
        internal uint ReadAdc(uint cardHandle, uint select, uint averages)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            uint adc = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.ReadAdc(cardHandle, select, averages, out adc);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.ReadAdc, cardHandle, select, averages);
                    returnVal = Stream.ReceiveMessage(typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        adc = (uint)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return adc;
        }

        /// <summary>
        /// Reads the current DAC word that WriteCurrentDac sets, as a uint.
        /// </summary>
        internal uint ReadCurrentDac(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            uint dac = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.ReadCurrentDac(cardHandle, out dac);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.ReadCurrentDac, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        dac = (uint)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return dac;
        }

        /// <summary>
        /// Reads one word at address, returned as a uint; it is 0 after a failed network call.
        /// </summary>
        internal uint ReadEeprom(uint cardHandle, uint address)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            uint data = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.ReadEeprom(cardHandle, address, out data);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.ReadEeprom, cardHandle, address);
                    returnVal = Stream.ReceiveMessage(typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        data = (uint)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return data;
        }

        /// <summary>
        /// Reads the output DAC word that WriteOutputDac sets, as a uint.
        /// </summary>
        internal uint ReadOutputDac(uint cardHandle)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            uint dac = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.ReadOutputDac(cardHandle, out dac);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.ReadOutputDac, cardHandle);
                    returnVal = Stream.ReceiveMessage(typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        dac = (uint)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return dac;
        }

        /// <summary>
        /// Reads the register at offset as a uint, with the same reply shape as ReadEeprom.
        /// </summary>
        internal uint ReadRegister(uint cardHandle, uint offset)
        {
            Int32 status = NativeMethods.STATUS_OK;
            Object[] returnVal;
            uint data = 0;

            if (IsPxiDevice())
            {
                status = NativeMethods.ReadRegister(cardHandle, offset, out data);
            }
            else
            {
                lock (this)
                {
                    Stream.SendMessage(FunctionId.ReadRegister, cardHandle, offset);
                    returnVal = Stream.ReceiveMessage(typeof(uint));
                    status = (int)returnVal[0];

                    if (status == NativeMethods.STATUS_OK)
                    {
                        data = (uint)returnVal[1];
                    }
                }
            }
            
            PsuException.TestReturnCode(status, this, cardHandle);
            return data;
        }

        #endregion API Methods

        #pragma warning restore 1591
    }
}
