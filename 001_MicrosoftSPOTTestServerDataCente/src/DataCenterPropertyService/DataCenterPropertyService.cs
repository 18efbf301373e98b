/*
 * Wraps a SOAP web service that lists the available data centres and returns the settings for any
 * one of them. PropertyService sends each call to its Url. The constructor points Url at a fixed
 * default, and callers may replace it before calling. GetDataCenterList yields the names, and
 * passing one of them to GetDataCenterProperties yields a DataCenterCacheObject whose public
 * fields the XmlSerializer fills from matching response elements. Each operation has a blocking
 * form and a Begin/End pair, and End must receive the IAsyncResult that its Begin returned.
 */
#pragma warning disable 1591

namespace Microsoft.SPOT.Test.Server.DataCenterCoreLib.DataCenterPropertyService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PropertyServiceSoap", Namespace="http://properties.example/DataCenterProperites")]
    public class PropertyService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public PropertyService() {
            // This is only the default endpoint: every call goes to whatever Url holds at that
            // moment, so a caller such as DataCenterItemList assigns its own address after
            // construction.
            this.Url = "http://propertyhost.example/SPOTPropertyService/DataCenterProperties.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://properties.example/DataCenterProperites/GetDataCenterList", RequestNamespace="http://properties.example/DataCenterProperites", ResponseNamespace="http://properties.example/DataCenterProperites", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] GetDataCenterList() {
            // Invoke sends an empty wrapped request and returns the deserialized response parts; a
            // SOAP fault from the server is thrown here as a SoapException instead of returning a
            // result.
            object[] results = this.Invoke("GetDataCenterList", new object[0]);
            // The single return value is element 0 of the results array, cast to the declared
            // return type.
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDataCenterList(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDataCenterList", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndGetDataCenterList(System.IAsyncResult asyncResult) {
            // EndInvoke blocks until the call started by BeginInvoke completes, then yields the
            // same results array that Invoke would have returned.
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://properties.example/DataCenterProperites/GetDataCenterProperties", RequestNamespace="http://properties.example/DataCenterProperites", ResponseNamespace="http://properties.example/DataCenterProperites", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DataCenterCacheObject GetDataCenterProperties(string dataCenter) {
            // The data centre name goes out as the only child of the wrapped request element.
            object[] results = this.Invoke("GetDataCenterProperties", new object[] {
                        dataCenter});
            return ((DataCenterCacheObject)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDataCenterProperties(string dataCenter, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDataCenterProperties", new object[] {
                        dataCenter}, callback, asyncState);
        }
        
        /// <remarks/>
        public DataCenterCacheObject EndGetDataCenterProperties(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DataCenterCacheObject)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://properties.example/DataCenterProperites")]
    public class DataCenterCacheObject {
        /// <summary>
        /// Each public field maps to a response element of the same name; a string field whose
        /// element is absent stays null.
        /// </summary>
        public string relayerURL;

        public string environment;

        public string relayerNet;

        public string mainWebURL;

        public string passportEnvironment;

        public string passportSignUpURL;

        public string passportSignInURL;

        public string passportSignOutURL;

        public string passportSignUpXmlURL;

        /// <summary>
        /// Because siteID is an int, it reads as 0 when its element is missing, which looks the
        /// same as a real value of 0.
        /// </summary>
        public int siteID;

        public string grayboxRootURL;

        public string calendarServiceURL;

        public string paparazziServiceURL;

        public string notificationServiceURL;

        public string breakingNewsServiceURL;

        public string subscriptionDataServicesURL;
    }
}

#pragma warning restore 1591
