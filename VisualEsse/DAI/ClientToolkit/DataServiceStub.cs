namespace DAI.ClientToolkit {
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.Xml;
    using System.Xml.Schema;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DataServicePortTypeSOAPBinding", Namespace="http://ogsadai.org.uk/namespaces/2005/10/service/wsi/dataservice/bindings")]
    public class DataServiceStub : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback listResourcesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback performOperationCompleted;
        
        private System.Threading.SendOrPostCallback terminateOperationCompleted;
        
        private System.Threading.SendOrPostCallback putFullyOperationCompleted;
        
        private System.Threading.SendOrPostCallback putBlockOperationCompleted;
        
        private System.Threading.SendOrPostCallback getFullyOperationCompleted;
        
        private System.Threading.SendOrPostCallback getBlockOperationCompleted;
        
        private System.Threading.SendOrPostCallback getNBlocksOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetResourcePropertyOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMultipleResourcePropertiesOperationCompleted;

        /// <remarks/>
        public DataServiceStub(string Url) {
            this.Url = Url;
        }
        
        /// <remarks/>
        public event listResourcesCompletedEventHandler listResourcesCompleted;
        
        /// <remarks/>
        public event getVersionCompletedEventHandler getVersionCompleted;
        
        /// <remarks/>
        public event performCompletedEventHandler performCompleted;
        
        /// <remarks/>
        public event terminateCompletedEventHandler terminateCompleted;
        
        /// <remarks/>
        public event putFullyCompletedEventHandler putFullyCompleted;
        
        /// <remarks/>
        public event putBlockCompletedEventHandler putBlockCompleted;
        
        /// <remarks/>
        public event getFullyCompletedEventHandler getFullyCompleted;
        
        /// <remarks/>
        public event getBlockCompletedEventHandler getBlockCompleted;
        
        /// <remarks/>
        public event getNBlocksCompletedEventHandler getNBlocksCompleted;

        /// <remarks/>
        public event GetResourcePropertyCompletedEventHandler GetResourcePropertyCompleted;

        /// <remarks/>
        public event GetMultipleResourcePropertiesCompletedEventHandler GetMultipleResourcePropertiesCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ogsadai.org.uk/namespaces/2005/10/service/wsi/dataservice#listResources", RequestNamespace="http://ogsadai.org.uk/namespaces/2005/10/service/types", ResponseNamespace="http://ogsadai.org.uk/namespaces/2005/10/service/types", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("resource")]
        public string[] listResources(string @void) {
            object[] results = this.Invoke("listResources", new object[] {
                        @void});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void listResourcesAsync(string @void) {
            this.listResourcesAsync(@void, null);
        }
        
        /// <remarks/>
        public void listResourcesAsync(string @void, object userState) {
            if ((this.listResourcesOperationCompleted == null)) {
                this.listResourcesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlistResourcesOperationCompleted);
            }
            this.InvokeAsync("listResources", new object[] {
                        @void}, this.listResourcesOperationCompleted, userState);
        }
        
        private void OnlistResourcesOperationCompleted(object arg) {
            if ((this.listResourcesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.listResourcesCompleted(this, new listResourcesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ogsadai.org.uk/namespaces/2005/10/service/wsi/dataservice#getVersion", RequestNamespace="http://ogsadai.org.uk/namespaces/2005/10/service/types", ResponseNamespace="http://ogsadai.org.uk/namespaces/2005/10/service/types", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("version")]
        public string getVersion() {
            object[] results = this.Invoke("getVersion", new object[0]);
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void getVersionAsync() {
            this.getVersionAsync(null);
        }
        
        /// <remarks/>
        public void getVersionAsync(object userState) {
            if ((this.getVersionOperationCompleted == null)) {
                this.getVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetVersionOperationCompleted);
            }
            this.InvokeAsync("getVersion", new object[0], this.getVersionOperationCompleted, userState);
        }
        
        private void OngetVersionOperationCompleted(object arg) {
            if ((this.getVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getVersionCompleted(this, new getVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ogsadai.org.uk/namespaces/2005/10/service/wsi/dataservice#perform", RequestNamespace="http://ogsadai.org.uk/namespaces/2005/10/service/perform/types", ResponseNamespace="http://ogsadai.org.uk/namespaces/2005/10/service/perform/types", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("result")]
        public System.Xml.XmlElement perform(System.Xml.XmlElement performDocument) {
            object[] results = this.Invoke("perform", new object[] {
                        performDocument});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public void performAsync(System.Xml.XmlElement performDocument) {
            this.performAsync(performDocument, null);
        }
        
        /// <remarks/>
        public void performAsync(System.Xml.XmlElement performDocument, object userState) {
            if ((this.performOperationCompleted == null)) {
                this.performOperationCompleted = new System.Threading.SendOrPostCallback(this.OnperformOperationCompleted);
            }
            this.InvokeAsync("perform", new object[] {
                        performDocument}, this.performOperationCompleted, userState);
        }
        
        private void OnperformOperationCompleted(object arg) {
            if ((this.performCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.performCompleted(this, new performCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ogsadai.org.uk/namespaces/2005/10/service/wsi/dataservice#terminate", RequestNamespace="http://ogsadai.org.uk/namespaces/2005/10/service/perform/types", ResponseNamespace="http://ogsadai.org.uk/namespaces/2005/10/service/perform/types", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void terminate() {
            this.Invoke("terminate", new object[0]);
        }
        
        /// <remarks/>
        public void terminateAsync() {
            this.terminateAsync(null);
        }
        
        /// <remarks/>
        public void terminateAsync(object userState) {
            if ((this.terminateOperationCompleted == null)) {
                this.terminateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnterminateOperationCompleted);
            }
            this.InvokeAsync("terminate", new object[0], this.terminateOperationCompleted, userState);
        }
        
        private void OnterminateOperationCompleted(object arg) {
            if ((this.terminateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.terminateCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ogsadai.org.uk/namespaces/2005/10/service/wsi/dataservice#putFully", RequestNamespace="http://ogsadai.org.uk/namespaces/2005/10/service/transport/types", ResponseElementName="putResponse", ResponseNamespace="http://ogsadai.org.uk/namespaces/2005/10/service/transport/types", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void putFully(string id, System.Xml.XmlElement data) {
            this.Invoke("putFully", new object[] {
                        id,
                        data});
        }
        
        /// <remarks/>
        public void putFullyAsync(string id, System.Xml.XmlElement data) {
            this.putFullyAsync(id, data, null);
        }
        
        /// <remarks/>
        public void putFullyAsync(string id, System.Xml.XmlElement data, object userState) {
            if ((this.putFullyOperationCompleted == null)) {
                this.putFullyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnputFullyOperationCompleted);
            }
            this.InvokeAsync("putFully", new object[] {
                        id,
                        data}, this.putFullyOperationCompleted, userState);
        }
        
        private void OnputFullyOperationCompleted(object arg) {
            if ((this.putFullyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.putFullyCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ogsadai.org.uk/namespaces/2005/10/service/wsi/dataservice#getFully", RequestNamespace="http://ogsadai.org.uk/namespaces/2005/10/service/transport/types", ResponseElementName="getResponse", ResponseNamespace="http://ogsadai.org.uk/namespaces/2005/10/service/transport/types", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("result")]
        public System.Xml.XmlElement getFully(string id) {
            object[] results = this.Invoke("getFully", new object[] {
                        id});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public void getFullyAsync(string id) {
            this.getFullyAsync(id, null);
        }
        
        /// <remarks/>
        public void getFullyAsync(string id, object userState) {
            if ((this.getFullyOperationCompleted == null)) {
                this.getFullyOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetFullyOperationCompleted);
            }
            this.InvokeAsync("getFully", new object[] {
                        id}, this.getFullyOperationCompleted, userState);
        }
        
        private void OngetFullyOperationCompleted(object arg) {
            if ((this.getFullyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getFullyCompleted(this, new getFullyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ibm.com/xmlns/stdwip/web-services/WS-ResourceProperties#GetResourceProperty", RequestNamespace="http://www.ibm.com/xmlns/stdwip/web-services/WS-ResourceProperties", ResponseNamespace="http://www.ibm.com/xmlns/stdwip/web-services/WS-ResourceProperties", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Default)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetResourcePropertyResponse", Namespace="http://www.ibm.com/xmlns/stdwip/web-services/WS-ResourceProperties")]
        public GetResourcePropertyResponse GetResourceProperty([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.ibm.com/xmlns/stdwip/web-services/WS-ResourceProperties")] System.Xml.XmlQualifiedName GetResourcePropertyRequest) {
            object[] results = this.Invoke("GetResourceProperty", new object[] {
                        GetResourcePropertyRequest});
            return ((GetResourcePropertyResponse)(results[0]));
        }

        /// <remarks/>
        public void GetResourcePropertyAsync(System.Xml.XmlQualifiedName GetResourcePropertyRequest) {
            this.GetResourcePropertyAsync(GetResourcePropertyRequest, null);
        }
        
        /// <remarks/>
        public void GetResourcePropertyAsync(System.Xml.XmlQualifiedName GetResourcePropertyRequest, object userState) {
            if ((this.GetResourcePropertyOperationCompleted == null)) {
                this.GetResourcePropertyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetResourcePropertyOperationCompleted);
            }
            this.InvokeAsync("GetResourceProperty", new object[] {
                        GetResourcePropertyRequest}, this.GetResourcePropertyOperationCompleted, userState);
        }
        
        private void OnGetResourcePropertyOperationCompleted(object arg) {
            if ((this.GetResourcePropertyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetResourcePropertyCompleted(this, new GetResourcePropertyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ibm.com/xmlns/stdwip/web-services/WS-ResourceProperties#GetMultipleResourceProperties", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetMultipleResourcePropertiesResponse", Namespace="http://www.ibm.com/xmlns/stdwip/web-services/WS-ResourceProperties")]
        public GetMultipleResourcePropertiesResponse GetMultipleResourceProperties([System.Xml.Serialization.XmlArrayItemAttribute("ResourceProperty", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)] [System.Xml.Serialization.XmlArrayAttribute(Namespace="http://www.ibm.com/xmlns/stdwip/web-services/WS-ResourceProperties")] System.Xml.XmlQualifiedName[] GetMultipleResourcePropertiesRequest) {
            object[] results = this.Invoke("GetMultipleResourceProperties", new object[] {
                        GetMultipleResourcePropertiesRequest});
            return ((GetMultipleResourcePropertiesResponse)(results[0]));
        }

        /// <remarks/>
        public void GetMultipleResourcePropertiesAsync(System.Xml.XmlQualifiedName[] GetMultipleResourcePropertiesRequest) {
            this.GetMultipleResourcePropertiesAsync(GetMultipleResourcePropertiesRequest, null);
        }
        
        /// <remarks/>
        public void GetMultipleResourcePropertiesAsync(System.Xml.XmlQualifiedName[] GetMultipleResourcePropertiesRequest, object userState) {
            if ((this.GetMultipleResourcePropertiesOperationCompleted == null)) {
                this.GetMultipleResourcePropertiesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMultipleResourcePropertiesOperationCompleted);
            }
            this.InvokeAsync("GetMultipleResourceProperties", new object[] {
                        GetMultipleResourcePropertiesRequest}, this.GetMultipleResourcePropertiesOperationCompleted, userState);
        }
        
        private void OnGetMultipleResourcePropertiesOperationCompleted(object arg) {
            if ((this.GetMultipleResourcePropertiesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMultipleResourcePropertiesCompleted(this, new GetMultipleResourcePropertiesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}
