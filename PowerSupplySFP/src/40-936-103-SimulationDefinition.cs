using System.Xml.Serialization;

namespace PowerSupplySFP
{
	/// <summary>
	/// Defines the structure of the XML file which contains a simulated data for the card.
	/// </summary>
	[XmlRoot("data", Namespace = "www.obnotraswitch.com/soft-front-panel/powerSupply")]
	public class SimulationXML
	{
		[XmlElement("channel")]
		public ChannelInfo ChannelInformation { get { return _channel; } set { _channel = value; } }

		/// <summary>
		/// Created up front, so a file without a channel element still yields an empty ChannelInfo
		/// instead of null.
		/// </summary>
		private ChannelInfo _channel = new ChannelInfo();
	}


	public class ChannelInfo
	{
	}
}
