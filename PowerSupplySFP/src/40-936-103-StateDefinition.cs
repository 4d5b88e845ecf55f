/*
 * Describes a saved card state as XML: a State holds a card type string and one ChannelSettings,
 * which in turn nests one Trigger. XmlSerializer maps each public property to the element named in
 * its attribute, within the state namespace, so changing those strings changes the file format.
 * Any field not found in a document keeps its initializer value below.
 */
using System;
using System.Xml.Serialization;

namespace PowerSupplySFP
{
	#region state

	/// <summary>
	/// Root element "state"; a document whose root is in another namespace will not match this
	/// class.
	/// </summary>
	[XmlRoot("state", Namespace = "www.obnotraswitch.com/state/power-supply-sfp")]
	public class State
	{
		[XmlElement("cardtype", DataType = "string")]
		public string CardType { get { return _cardType; } set { _cardType = value; } }

		/// <summary>
		/// XmlSerializer leaves a null Channel out of the written XML, and reading a document with
		/// no channel element leaves Channel null, so callers must check it.
		/// </summary>
		[XmlElement("channel", typeof(ChannelSettings))]
		public ChannelSettings Channel { get { return _channel; } set { _channel = value; } }

		#region members

		/// <summary>
		/// Starts empty rather than null, so CardType is non-null until a null is assigned.
		/// </summary>
		private string _cardType = string.Empty;
		private ChannelSettings _channel = null;

		#endregion
	}

	public class ChannelSettings
	{
		/// <summary>
		/// The element is "currentVoltage" although the property is OutputVoltage; both name the
		/// same value.
		/// </summary>
		[XmlElement("currentVoltage", DataType = "double")]
		public double OutputVoltage { get { return _outputVoltage; } set { _outputVoltage = value; } }

		[XmlElement("currentLimit", DataType = "double")]
		public double CurrentLimit { get { return _currentLimit; } set { _currentLimit = value; } }

		[XmlElement("powerLimit", DataType = "double")]
		public double PowerLimit { get { return _powerLimit; } set { _powerLimit = value; } }

		[XmlElement("connection", DataType = "int")]
		public int Connection { get { return _connection; } set { _connection = value; } }

		[XmlElement("outputPower", DataType = "boolean")]
		public bool OutputPower { get { return _outputPower; } set { _outputPower = value; } }

		/// <summary>
		/// As with Channel, a null Trigger is omitted on write and stays null when its element is
		/// missing on read.
		/// </summary>
		[XmlElement("trigger", typeof(Trigger))]
		public Trigger Trigger { get { return _trigger; } set { _trigger = value; } }

		#region members

		private double _outputVoltage = 0.0;
		private double _currentLimit = 0.0;
		private double _powerLimit = 0.0;
		private int _connection = 0;
		private bool _outputPower = false;
		private Trigger _trigger = null;

		#endregion
	}

	public class Trigger
	{
		[XmlElement("source", DataType = "int")]
		public int Source { get { return _source; } set { _source = value; } }

		[XmlElement("action", DataType = "int")]
		public int Action { get { return _action; } set { _action = value; } }

		[XmlElement("mode", DataType = "int")]
		public int Mode { get { return _mode; } set { _mode = value; } }

		[XmlElement("level", DataType = "int")]
		public int Level { get { return _level; } set { _level = value; } }

		[XmlElement("voltage", DataType = "double")]
		public double Voltage { get { return _voltage; } set { _voltage = value; } }

		[XmlElement("current", DataType = "double")]
		public double Current { get { return _current; } set { _current = value; } }

		[XmlElement("captureAddress", DataType = "int")]
		public int CaptureAddress { get { return _captureAddress; } set { _captureAddress = value; } }

		[XmlElement("clockDivider", DataType = "int")]
		public int ClockDivider { get { return _clockDivider; } set { _clockDivider = value; } }

		[XmlElement("swTriggerEnabled", DataType = "boolean")]
		public bool SWTriggerEnabled { get { return _swTriggerEnabled; } set { _swTriggerEnabled = value; } }

		#region members

		private int _source = 0;
		private int _action = 0;
		private int _mode = 0;
		private int _level = 0;
		/// <summary>
		/// The only trigger default that is not zero or false; a document lacking clockDivider
		/// loads as 1.
		/// </summary>
		private int _clockDivider = 1;
		private double _voltage = 0.0;
		private double _current = 0.0;
		private int _captureAddress = 0;
		private bool _swTriggerEnabled = false;

		#endregion
	}

	#endregion
}
