/*
 * Lists the frame statuses the radio relayer returns, which FrameStream and the Station worker act
 * on.
 */
namespace Microsoft.SPOT.Test.Server.DataCenterCoreLib.RadioRelayerWebService
{
	using System.Xml.Serialization;

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alerts.push.example/RadioRelayer/")]
	public enum FRAME_STATUS
	{
		GOOD,
		NO_STATION,
		NOT_READY,
		TOO_OLD,
		MISSING,
	}
}
