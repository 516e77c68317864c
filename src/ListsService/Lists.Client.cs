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
    
    /// <summary>
    /// Event data of a completed asynchronous call returning <typeparamref name="T"/>, the base of
    /// the ...CompletedEventArgs classes below.
    /// </summary>
    public abstract class ListsCompletedEventArgs<T> : AsyncCompletedEventArgs {
        
        private readonly object[] results;
        
        internal ListsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public T Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((T)(this.results[0]));
            }
        }
    }
    
    public class AddAttachmentCompletedEventArgs : ListsCompletedEventArgs<string> { internal AddAttachmentCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class AddDiscussionBoardItemCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal AddDiscussionBoardItemCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class AddListCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal AddListCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class AddListFromFeatureCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal AddListFromFeatureCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class AddWikiPageCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal AddWikiPageCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class ApplyContentTypeToListCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal ApplyContentTypeToListCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class CheckInFileCompletedEventArgs : ListsCompletedEventArgs<bool> { internal CheckInFileCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class CheckOutFileCompletedEventArgs : ListsCompletedEventArgs<bool> { internal CheckOutFileCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class CreateContentTypeCompletedEventArgs : ListsCompletedEventArgs<string> { internal CreateContentTypeCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class DeleteContentTypeCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal DeleteContentTypeCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class DeleteContentTypeXmlDocumentCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal DeleteContentTypeXmlDocumentCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class GetAttachmentCollectionCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal GetAttachmentCollectionCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class GetListAndViewCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal GetListAndViewCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class GetListCollectionCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal GetListCollectionCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class GetListCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal GetListCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class GetListContentTypeCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal GetListContentTypeCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class GetListContentTypesAndPropertiesCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal GetListContentTypesAndPropertiesCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class GetListContentTypesCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal GetListContentTypesCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class GetListItemChangesCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal GetListItemChangesCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class GetListItemChangesSinceTokenCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal GetListItemChangesSinceTokenCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class GetListItemChangesWithKnowledgeCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal GetListItemChangesWithKnowledgeCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class GetListItemsCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal GetListItemsCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class GetVersionCollectionCompletedEventArgs : ListsCompletedEventArgs<XmlNode> { internal GetVersionCollectionCompletedEventArgs(object[] r, System.Exception e, bool c, object s) : base(r, e, c, s) { } }
}
