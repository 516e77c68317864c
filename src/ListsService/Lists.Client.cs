namespace Syrilix.SharePoint.UI.Administration.Lists.ListsService {
    using System.Xml;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    
    
    /// <summary>
    /// SOAP 1.1 client of SharePoint's Lists web service (_vti_bin/Lists.asmx), with the calls
    /// ListProvider makes.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="ListsSoap", Namespace="http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class Lists : SoapHttpClientProtocol {
        
        private const string SoapNamespace = "http://schemas.microsoft.com/sharepoint/soap/";
        
        /// <remarks/>
        public Lists() {
            this.Url = global::Syrilix.SharePoint.UI.Administration.Lists.Properties.Settings.Default.BusinessDataListConnector2010Core_ListsService_Lists;
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute(SoapNamespace + "GetListCollection", RequestNamespace=SoapNamespace, ResponseNamespace=SoapNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlNode GetListCollection() {
            object[] results = this.Invoke("GetListCollection", new object[0]);
            return ((XmlNode)(results[0]));
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute(SoapNamespace + "GetList", RequestNamespace=SoapNamespace, ResponseNamespace=SoapNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlNode GetList(string listName) {
            object[] results = this.Invoke("GetList", new object[] {
                        listName});
            return ((XmlNode)(results[0]));
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute(SoapNamespace + "GetListAndView", RequestNamespace=SoapNamespace, ResponseNamespace=SoapNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlNode GetListAndView(string listName, string viewName) {
            object[] results = this.Invoke("GetListAndView", new object[] {
                        listName,
                        viewName});
            return ((XmlNode)(results[0]));
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute(SoapNamespace + "GetListItems", RequestNamespace=SoapNamespace, ResponseNamespace=SoapNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webID) {
            object[] results = this.Invoke("GetListItems", new object[] {
                        listName,
                        viewName,
                        query,
                        viewFields,
                        rowLimit,
                        queryOptions,
                        webID});
            return ((XmlNode)(results[0]));
        }
    }
    
    // Event data of the asynchronous calls that the delegates in Lists.cs name; this client makes
    // no asynchronous calls, so none is raised.

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class AddAttachmentCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal AddAttachmentCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class AddDiscussionBoardItemCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal AddDiscussionBoardItemCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class AddListCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal AddListCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class AddListFromFeatureCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal AddListFromFeatureCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class AddWikiPageCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal AddWikiPageCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class ApplyContentTypeToListCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal ApplyContentTypeToListCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class CheckInFileCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal CheckInFileCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class CheckOutFileCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal CheckOutFileCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class CreateContentTypeCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal CreateContentTypeCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class DeleteContentTypeCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal DeleteContentTypeCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class DeleteContentTypeXmlDocumentCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal DeleteContentTypeXmlDocumentCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class GetAttachmentCollectionCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal GetAttachmentCollectionCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class GetListAndViewCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal GetListAndViewCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class GetListCollectionCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal GetListCollectionCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class GetListCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal GetListCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class GetListContentTypeCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal GetListContentTypeCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class GetListContentTypesAndPropertiesCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal GetListContentTypesAndPropertiesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class GetListContentTypesCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal GetListContentTypesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class GetListItemChangesCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal GetListItemChangesCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class GetListItemChangesSinceTokenCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal GetListItemChangesSinceTokenCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class GetListItemChangesWithKnowledgeCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal GetListItemChangesWithKnowledgeCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class GetListItemsCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal GetListItemsCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public class GetVersionCollectionCompletedEventArgs : AsyncCompletedEventArgs {
        
        internal GetVersionCollectionCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
}
