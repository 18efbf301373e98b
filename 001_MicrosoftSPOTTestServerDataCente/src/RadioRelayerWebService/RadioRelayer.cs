/*
 * Wraps a SOAP radio relayer that lists networks and stations and returns broadcast frames. The
 * lookups chain by argument: GetNetworkList gives network names, the station calls take one
 * network, and a network plus a station select a frame stream. A frame can be fetched by number,
 * by time, or as the sync frame, and GetFrameStreamInfo returns start and end numbers and times
 * for the stream. RadioRelayer reads its endpoint from an application setting when present, and
 * otherwise uses a fixed default. Frame results are declared as Frame2, the subclass of Frame that
 * adds a frame time.
 */
#pragma warning disable 1591

namespace Microsoft.SPOT.Test.Server.DataCenterCoreLib.RadioRelayerWebService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Frame))]
    [System.Web.Services.WebServiceBindingAttribute(Name="RadioRelayerSoap", Namespace="http://alerts.push.direct.example/RadioRelayer/")]
    public class RadioRelayer : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public RadioRelayer() {
            // The setting is looked up by the class's full name; a missing key yields null, and
            // the hard-coded address is used instead.
            string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["Microsoft.SPOT.Test.Server.DataCenterCoreLib.RadioRelayerWebService.RadioRelayer"];
            if ((urlSetting != null)) {
                // Concatenating an empty string leaves the setting as it is; an empty value is not
                // null, so it still becomes the Url.
                this.Url = urlSetting + "";
            }
            else {
                this.Url = "http://alerts.relayer.example/radiorelayer/radiorelayer.asmx";
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://alerts.push.direct.example/RadioRelayer/GetNetworkList", RequestNamespace="http://alerts.push.direct.example/RadioRelayer/", ResponseNamespace="http://alerts.push.direct.example/RadioRelayer/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] GetNetworkList() {
            // Takes no arguments and returns element 0 of the response, the array of network
            // names.
            object[] results = this.Invoke("GetNetworkList", new object[0]);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetNetworkList(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetNetworkList", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndGetNetworkList(System.IAsyncResult asyncResult) {
            // Blocks until the call started by BeginGetNetworkList finishes, and rethrows any SOAP
            // fault it raised.
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://alerts.push.direct.example/RadioRelayer/GetStationList", RequestNamespace="http://alerts.push.direct.example/RadioRelayer/", ResponseNamespace="http://alerts.push.direct.example/RadioRelayer/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] GetStationList(string network) {
            // The network name is the only request element, and the result is the list of station
            // names the service returns for it.
            object[] results = this.Invoke("GetStationList", new object[] {
                        network});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetStationList(string network, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetStationList", new object[] {
                        network}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndGetStationList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://alerts.push.direct.example/RadioRelayer/GetStationInfoList", RequestNamespace="http://alerts.push.direct.example/RadioRelayer/", ResponseNamespace="http://alerts.push.direct.example/RadioRelayer/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public StationInfo[] GetStationInfoList(string network) {
            // Sends the same request as GetStationList, but each entry comes back as a StationInfo
            // object rather than a bare name.
            object[] results = this.Invoke("GetStationInfoList", new object[] {
                        network});
            return ((StationInfo[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetStationInfoList(string network, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetStationInfoList", new object[] {
                        network}, callback, asyncState);
        }
        
        /// <remarks/>
        public StationInfo[] EndGetStationInfoList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((StationInfo[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://alerts.push.direct.example/RadioRelayer/GetFrame", RequestNamespace="http://alerts.push.direct.example/RadioRelayer/", ResponseNamespace="http://alerts.push.direct.example/RadioRelayer/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Frame2 GetFrame(string network, string station, uint frameNumber) {
            // frameNumber is a uint, so a negative number cannot be passed; the three arguments
            // are serialized in this order.
            object[] results = this.Invoke("GetFrame", new object[] {
                        network,
                        station,
                        frameNumber});
            // The declared type is Frame2, so the cast gives the subclass carrying frameTime as
            // well as the frame number, status and bytes.
            return ((Frame2)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetFrame(string network, string station, uint frameNumber, System.AsyncCallback callback, object asyncState) {
            // The arguments must keep the blocking overload's order (network, station,
            // frameNumber), because they are bound to request elements by position.
            return this.BeginInvoke("GetFrame", new object[] {
                        network,
                        station,
                        frameNumber}, callback, asyncState);
        }
        
        /// <remarks/>
        public Frame2 EndGetFrame(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Frame2)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://alerts.push.direct.example/RadioRelayer/GetSyncFrame", RequestNamespace="http://alerts.push.direct.example/RadioRelayer/", ResponseNamespace="http://alerts.push.direct.example/RadioRelayer/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Frame2 GetSyncFrame(string network, string station) {
            // Only network and station are sent, so which frame counts as the sync frame is
            // decided by the server.
            object[] results = this.Invoke("GetSyncFrame", new object[] {
                        network,
                        station});
            return ((Frame2)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetSyncFrame(string network, string station, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetSyncFrame", new object[] {
                        network,
                        station}, callback, asyncState);
        }
        
        /// <remarks/>
        public Frame2 EndGetSyncFrame(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Frame2)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://alerts.push.direct.example/RadioRelayer/GetFrameStreamInfo", RequestNamespace="http://alerts.push.direct.example/RadioRelayer/", ResponseNamespace="http://alerts.push.direct.example/RadioRelayer/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public FrameStreamInfo GetFrameStreamInfo(string network, string station) {
            // Returns the stream's start and end numbers and times in one FrameStreamInfo, which a
            // caller can use to keep GetFrame requests within the reported range.
            object[] results = this.Invoke("GetFrameStreamInfo", new object[] {
                        network,
                        station});
            return ((FrameStreamInfo)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetFrameStreamInfo(string network, string station, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetFrameStreamInfo", new object[] {
                        network,
                        station}, callback, asyncState);
        }
        
        /// <remarks/>
        public FrameStreamInfo EndGetFrameStreamInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((FrameStreamInfo)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.WebMethodAttribute(MessageName="GetFrame1")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://alerts.push.direct.example/RadioRelayer/GetFrameFromDateTime", RequestElementName="GetFrameFromDateTime", RequestNamespace="http://alerts.push.direct.example/RadioRelayer/", ResponseElementName="GetFrameFromDateTimeResponse", ResponseNamespace="http://alerts.push.direct.example/RadioRelayer/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetFrameFromDateTimeResult")]
        public Frame2 GetFrame(string network, string station, System.DateTime frameTime) {
            // The name passed to Invoke is GetFrame1, the MessageName set above, not the C# method
            // name. That is how the proxy finds this overload's attributes, which put
            // GetFrameFromDateTime on the wire as both the request element and the SOAPAction.
            // Changing the MessageName without changing this string breaks the call.
            object[] results = this.Invoke("GetFrame1", new object[] {
                        network,
                        station,
                        frameTime});
            // The result is read from the GetFrameFromDateTimeResult element named by the return
            // attribute, then cast to Frame2.
            return ((Frame2)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetFrame1(string network, string station, System.DateTime frameTime, System.AsyncCallback callback, object asyncState) {
            // The asynchronous pair passes the same GetFrame1 message name, so it also reaches
            // GetFrameFromDateTime and sends the frame time rather than a frame number.
            return this.BeginInvoke("GetFrame1", new object[] {
                        network,
                        station,
                        frameTime}, callback, asyncState);
        }
        
        /// <remarks/>
        public Frame2 EndGetFrame1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Frame2)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alerts.push.direct.example/RadioRelayer/")]
    public class StationInfo {
        
        /// <remarks/>
        public string region;

        /// <remarks/>
        public string callsign;

        /// <remarks/>
        public double frequency;

        /// <remarks/>
        public string CallSign;

        /// <remarks/>
        public string Region;

        /// <remarks/>
        public double Frequency;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alerts.push.direct.example/RadioRelayer/")]
    public class FrameStreamInfo {
        
        /// <remarks/>
        public System.DateTime frameStreamStartTime;

        /// <remarks/>
        public uint frameStreamStartNumber;

        /// <remarks/>
        public System.DateTime frameStreamEndTime;

        /// <remarks/>
        public uint frameStreamEndNumber;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Frame2))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alerts.push.direct.example/RadioRelayer/")]
    public class Frame {
        
        /// <remarks/>
        public uint frameNumber;

        /// <remarks/>
        public FRAME_STATUS status;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] frameBytes;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alerts.push.direct.example/RadioRelayer/")]
    public class Frame2 : Frame {
        
        /// <remarks/>
        public System.DateTime frameTime;
    }
}

#pragma warning restore 1591
