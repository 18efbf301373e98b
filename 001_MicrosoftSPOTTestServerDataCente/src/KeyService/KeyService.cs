/*
 * Fetches a service key from a SOAP key service. KeyServiceClass takes its endpoint from an
 * application setting when one is present, and otherwise from a fixed default. GetServiceKey sends
 * the requested ServiceKeyType and returns a KeyRecord, whose byte fields arrive as base64 text
 * that the XmlSerializer decodes into byte arrays.
 */
#pragma warning disable 1591

namespace Microsoft.SPOT.Test.Server.DataCenterCoreLib.KeyService {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="KeyServiceClassSoap", Namespace="http://alerts.push.direct.example/GrayBoxService")]
    public class KeyServiceClass : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public KeyServiceClass() {
            // The setting is looked up by the class's full name; if that key is absent the lookup
            // yields null, and the default address below is used.
            string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["Microsoft.SPOT.Test.Server.DataCenterCoreLib.KeyService.KeyServiceClass"];
            if ((urlSetting != null)) {
                // Appending an empty string leaves the value unchanged; an empty setting is not
                // null, so it still replaces the default.
                this.Url = urlSetting + "";
            }
            else {
                this.Url = "http://grayboxhost.example:83/graybox/keyservice.asmx";
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://alerts.push.direct.example/GrayBoxService/GetServiceKey", RequestNamespace="http://alerts.push.direct.example/GrayBoxService", ResponseNamespace="http://alerts.push.direct.example/GrayBoxService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public KeyRecord GetServiceKey(ServiceKeyType type) {
            object[] results = this.Invoke("GetServiceKey", new object[] {
                        type});
            // The single result is element 0 of the response array, cast to KeyRecord.
            return ((KeyRecord)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetServiceKey(ServiceKeyType type, System.AsyncCallback callback, object asyncState) {
            // The asynchronous pair for the same call: pass the returned IAsyncResult to
            // EndGetServiceKey to get the KeyRecord.
            return this.BeginInvoke("GetServiceKey", new object[] {
                        type}, callback, asyncState);
        }
        
        /// <remarks/>
        public KeyRecord EndGetServiceKey(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((KeyRecord)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alerts.push.direct.example/GrayBoxService")]
    public class KeyRecord {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] SymmetricKey;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] KeyFingerPrint;

        /// <remarks/>
        public System.DateTime ExpirationDate;
    }
}

#pragma warning restore 1591
