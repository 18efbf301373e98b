/*
 * Lists the key choices that GetKey passes to the key service.
 */
namespace Microsoft.SPOT.Test.Server.DataCenterCoreLib.KeyService
{
	using System.Xml.Serialization;

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alerts.push.example/GrayBoxService")]
	public enum ServiceKeyType
	{
		CURRENT,
		NEXT,
	}
}
