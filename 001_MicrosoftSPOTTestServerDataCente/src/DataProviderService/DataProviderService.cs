/*
 * Wraps a SOAP service that reports a feed provider address, pushes feed changes, forces
 * collection of a feed, and reads feed or database content back as raw XML. DataProviderService
 * posts each call to its Url, which the constructor sets to a fixed default that callers can
 * reassign. Every feed operation takes a BaseFeed, which is abstract, so a caller passes a
 * NewsFeed or a CBCNewsFeed. The XmlInclude attributes on BaseFeed let the serializer write the
 * concrete type, so the server receives the derived fields. Results come back as XmlNode rather
 * than typed objects, leaving the caller to pick out the elements it needs.
 */
#pragma warning disable 1591

namespace Microsoft.SPOT.Test.Server.DataCenterCoreLib.DataProviderService {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DataProviderServiceSoap", Namespace="http://tempuri.org/")]
    public class DataProviderService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public DataProviderService() {
            // This is only the default address; assign Url after construction to reach another
            // host.
            this.Url = "http://grayboxhost.example:83/graybox/DataProviderService.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetFeedProviderUrl", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetFeedProviderUrl() {
            // No parameters are sent, and the returned string is element 0 of the deserialized
            // response.
            object[] results = this.Invoke("GetFeedProviderUrl", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetFeedProviderUrl(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetFeedProviderUrl", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetFeedProviderUrl(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ChangeFeed", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ChangeFeed(BaseFeed myFeed) {
            // A void service call still blocks until the response arrives, and a SOAP fault is
            // thrown as a SoapException, so a normal return means the server reported no fault.
            this.Invoke("ChangeFeed", new object[] {
                        myFeed});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginChangeFeed(BaseFeed myFeed, System.AsyncCallback callback, object asyncState) {
            // This is the asynchronous form of ChangeFeed; the feed is put in the argument array
            // exactly as in the blocking call.
            return this.BeginInvoke("ChangeFeed", new object[] {
                        myFeed}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndChangeFeed(System.IAsyncResult asyncResult) {
            // EndInvoke is still needed for a void operation, because it waits for completion and
            // rethrows any fault raised during the call.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ChangeFeedUrl", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ChangeFeedUrl(BaseFeed myFeed) {
            // The request has the same shape as ChangeFeed; only the operation name, and with it
            // the SOAPAction header, differs.
            this.Invoke("ChangeFeedUrl", new object[] {
                        myFeed});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginChangeFeedUrl(BaseFeed myFeed, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ChangeFeedUrl", new object[] {
                        myFeed}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndChangeFeedUrl(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ForceCollection", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ForceCollection(BaseFeed myFeed) {
            // The whole feed object, derived fields included, is serialized into the request, and
            // no return value is read.
            this.Invoke("ForceCollection", new object[] {
                        myFeed});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginForceCollection(BaseFeed myFeed, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ForceCollection", new object[] {
                        myFeed}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndForceCollection(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetFeedFromDataStore", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlNode GetFeedFromDataStore(BaseFeed myFeed) {
            // The XmlNode holds the response content as untyped XML, so its layout is whatever the
            // server writes, and nothing here checks it.
            object[] results = this.Invoke("GetFeedFromDataStore", new object[] {
                        myFeed});
            return ((System.Xml.XmlNode)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetFeedFromDataStore(BaseFeed myFeed, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetFeedFromDataStore", new object[] {
                        myFeed}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlNode EndGetFeedFromDataStore(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlNode)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetDataFromDB", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlNode GetDataFromDB(string command, string[] columnNames) {
            // The two arguments go out as request elements in this order, and the string array
            // becomes a wrapper element with one child per column name.
            object[] results = this.Invoke("GetDataFromDB", new object[] {
                        command,
                        columnNames});
            return ((System.Xml.XmlNode)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDataFromDB(string command, string[] columnNames, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDataFromDB", new object[] {
                        command,
                        columnNames}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlNode EndGetDataFromDB(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlNode)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/dummyMethod", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void dummyMethod(BaseFeed bFeed, NewsFeed nFeed, CBCNewsFeed cFeed) {
            // Sends one instance of each feed type in a single call and reads no result.
            this.Invoke("dummyMethod", new object[] {
                        bFeed,
                        nFeed,
                        cFeed});
        }
        
        /// <remarks/>
        public System.IAsyncResult BegindummyMethod(BaseFeed bFeed, NewsFeed nFeed, CBCNewsFeed cFeed, System.AsyncCallback callback, object asyncState) {
            // The three feeds go into the argument array in the same order as in the blocking
            // dummyMethod call.
            return this.BeginInvoke("dummyMethod", new object[] {
                        bFeed,
                        nFeed,
                        cFeed}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EnddummyMethod(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CBCNewsFeed))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(NewsFeed))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public abstract class BaseFeed {
        /// <summary>
        /// These fields are shared by both feed kinds; as public fields they are serialized as
        /// elements named exactly as written here, prefix included.
        /// </summary>
        public string m_FeedName;

        public string m_StreamId;

        /// <summary>
        /// This is an int, so it is sent as 0 when never set.
        /// </summary>
        public int m_ProcessHandlerId;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class CBCNewsFeed : BaseFeed {
        
        /// <summary>
        /// The CBC variant adds title, abstract and link fields to the base fields, and the
        /// serializer writes the base fields first.
        /// </summary>
        public string m_Title;

        public string m_Abstract;

        public string m_Href;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class NewsFeed : BaseFeed {
        
        /// <summary>
        /// These are the news variant's own fields; its m_Title is a separate field from
        /// CBCNewsFeed.m_Title, and the two types share nothing beyond BaseFeed.
        /// </summary>
        public string m_Sect;

        public string m_Title;

        public string m_Text;

        public string m_Url;
    }
}

#pragma warning restore 1591
