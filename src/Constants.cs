/*
 * Holds the shared values of the list-connector administration code: resource keys that are looked
 * up for UI text, format patterns for URLs, keys, batch XML and HTML fragments, field internal
 * names, event receiver names and numeric limits. Format patterns take their arguments in the
 * order of their numbered placeholders, and some values are meant to be joined, such as the two
 * JavaScript halves or the batch and method formats. Every field is static readonly, so the values
 * are set in textual order when the class is first used, which matters where one field is built
 * from another.
 */
using System;
namespace Syrilix.SharePoint.UI.Administration.Lists
{
    /// <summary>
    /// Because the fields are static readonly rather than const, code in other assemblies reads
    /// them at run time and sees a changed value without being recompiled.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// A type's full name without an assembly part; Type.GetType given only this string
        /// searches the calling assembly and mscorlib, so loading the type from elsewhere needs an
        /// assembly name appended.
        /// </summary>
        public static readonly string CONST_KVLC_TYPENAME = "Syrilix.SharePoint.KeyValueLookup.KeyValueLookupFieldControl";

        public static readonly string CONST_PRODUCTNAME_FULL = "Syrilix BDLC2010";
        public static readonly string CONST_PRODUCTNAME_WSP = "syrilix.sharepointbusinessdatalistconnector2010.wsp";
        public static readonly string PRODUCT_ID = "SharePointBusinessDataListConnector";
        public static readonly Version PRODUCT_VERSION = new Version(5, 0, 1, 0);
        /// <summary>
        /// Full assembly display names; the two share version, culture and key token and differ
        /// only in the simple name, and a strong-named load by either needs every part to match.
        /// </summary>
        public static readonly string ASSEMBLY_NAME = "Syrilix.SharePoint.BusinessDataListConnector, Version=1.0.0.0, Culture=neutral, PublicKeyToken=5aa2b7e0fd8b40f5";
        public static readonly string ASSEMBLY_NAME_DEBUG = "BusinessDataListConnector2010Core, Version=1.0.0.0, Culture=neutral, PublicKeyToken=5aa2b7e0fd8b40f5";
        public static readonly string VERSION_NAME_PREFIX = "Business Data List Connector Version: ";

        /// <summary>
        /// BDLC_FEATURE_ID parses this text into a Guid further down, so it has to stay in valid
        /// Guid form.
        /// </summary>
        public static readonly string BDLC_LIST_FEATURE_ID = "f8b0d960-6992-42bc-8d28-b392d11252f9";
        public static readonly string BDLC_LIST_FEATURE_ID_APP = "cbed2f61-dd49-4792-8e29-8626737df759";
        public static readonly string BDLC_RESOURCE = "L2BusinessDataListConnector";
        /// <summary>
        /// In SharePoint's $Resources:File,Key syntax this prefix is followed by a resource file
        /// name such as BDLC_RESOURCE, a comma and a key, e.g. RESOURCE_PREFIX + BDLC_RESOURCE +
        /// "," + BDLC_LIST_TITLE gives $Resources:, the BDLC_RESOURCE value, a comma and
        /// BDLC_Configuration_List_Title.
        /// </summary>
        public static readonly string RESOURCE_PREFIX = "$Resources:";
        /// <summary>
        /// Most values from here on name resource entries instead of holding display text;
        /// UpdateActionControl passes the UpdateList_Action keys to Helpers.GetResource, and each
        /// key has to equal its entry's name exactly.
        /// </summary>
        public static readonly string BDLC_LIST_TITLE = "BDLC_Configuration_List_Title";
        public static readonly string BDLC_LIST_DESCRIPTION = "BDLC_Configuration_List_Description";
        public static readonly string BDLC_FIELD_PROVIDER_DISPLAYNAME = "Field_Connection_Provider";
        public static readonly string BDLC_FIELD_TIMEOUT_DISPLAYNAME = "Field_Timeout";
        public static readonly string BDLC_FIELD_DISPLAYNAME_SYNC = "Field_Sync";
        public static readonly string BDLC_FIELD_DISPLAYNAME_AMU = "Field_RestrictManualUpdate";
        public static readonly string RESOURCE_PAGE_TITLE_WINDOW = "Page_Title_Window";
        public static readonly string RESOURCE_PAGE_TITLE = "Page_Title";
        public static readonly string RESOURCE_BTN_OK = "Btn_Ok_Text";
        public static readonly string RESOURCE_BTN_CANCEL = "Btn_Cancel_Text";
        public static readonly string RESOURCE_LBL_ERRORHEADER = "Label_ErrorHeader";
        public static readonly string RESOURCE_LINK_DELETE_ITEM = "Lnk_Delete_Item";
        public static readonly string RESOURCE_CONNECTION_PROVIDER_SECTION_HEADER = "Connection_Provider_Section_Header";
        public static readonly string RESOURCE_CONNECTION_PROVIDER_SECTION_DESCRIPTION = "Connection_Provider_Section_Description";
        public static readonly string RESOURCE_CONNECTION_PROVIDER_HEADER = "Connection_Provider_Header";
        public static readonly string RESOURCE_CONNECTION_STRING_SECTION_HEADER = "Connection_String_Section_Header";
        public static readonly string RESOURCE_CONNECTION_STRING_SECTION_DESCRIPTION = "Connection_String_Section_Description";
        public static readonly string RESOURCE_CONNECTION_STRING_HEADER = "Connection_String_Header";
        public static readonly string RESOURCE_CONNECTION_STRING_VALIDATE_BTN = "Connection_String_Validate_Btn_Text";
        public static readonly string RESOURCE_SELECT_STATEMENT_SECTION_HEADER = "Select_Statement_Section_Header";
        public static readonly string RESOURCE_SELECT_STATEMENT_SECTION_DESCRIPTION = "Select_Statement_Section_Description";
        public static readonly string RESOURCE_SELECT_STATEMENT_HEADER = "Select_Statement_Header";
        public static readonly string RESOURCE_SELECT_STATEMENT_VALIDATE_BTN = "Select_Statement_Validate_Btn_Text";
        public static readonly string RESOURCE_PREVIEW_BTN = "Preview_Btn_Text";
        public static readonly string RESOURCE_PRIMARY_KEY_SECTION_HEADER = "Primary_Key_Section_Header";
        public static readonly string RESOURCE_PRIMARY_KEY_SECTION_DESCRIPTION = "Primary_Key_Section_Description";
        public static readonly string RESOURCE_PRIMARY_KEY_HEADER = "Primary_Key_Header";
        public static readonly string RESOURCE_PRIMARY_KEY_VALIDATE_BTN = "Primary_Key_Validate_Btn_Text";
        public static readonly string RESOURCE_SHAREPOINT_SECTION_HEADER = "SharePoint_Section_Header";
        public static readonly string RESOURCE_SHAREPOINT_SECTION_DESCRIPTION = "SharePoint_Section_Description";
        public static readonly string RESOURCE_CREATE_LIST_DESCRIPTION = "Create_List_Description";
        public static readonly string RESOURCE_UPDATE_LIST_DESCRIPTION = "Update_List_Description";
        public static readonly string RESOURCE_CREATE_LIST_BTN = "Create_List_Btn_Text";
        public static readonly string RESOURCE_CHECK_FIELDS_BTN = "Check_Fields_Btn_Text";
        public static readonly string RESOURCE_UPDATE_LIST_BTN = "Update_List_Btn_Text";
        public static readonly string RESOURCE_TIMER_JOB_SECTION_HEADER = "Timer_Job_Section_Header";
        public static readonly string RESOURCE_TIMER_JOB_SECTION_DESCRIPTION = "Timer_Job_Section_Description";
        public static readonly string RESOURCE_TIMER_JOB_DESCRIPTION = "Timer_Job_Description";
        public static readonly string RESOURCE_INTERVAL_LABELTEXT = "Interval_Labeltext";
        public static readonly string RESOURCE_DELAYUNTILUNLOCK_LABELTEXT = "delayuntilunlock_Labeltext";
        public static readonly string RESOURCE_EMAIL_LABELTEXT = "email_Labeltext";
        public static readonly string RESOURCE_EMAIL_HEADER = "email_Header";
        public static readonly string RESOURCE_EMAIL_DESC = "email_Description";
        public static readonly string RESOURCE_FIELD_EMAIL_TITLE = "Field_Email_Title";
        public static readonly string RESOURCE_FIELD_EMAIL_SUBJECT_TITLE = "Field_Email_Subject_Title";
        public static readonly string RESOURCE_FIELD_EMAIL_BODY_TITLE = "Field_Email_Body_Title";

        public static readonly string PATTERN_ERROR_EMAILSUBJECT = "Pattern_Email_Subject";
        public static readonly string PATTERN_ERROR_EMAILBODY = "Pattern_Email_Body";
        /// <summary>
        /// These tokens are plain text in braces and suit string replacement such as
        /// Replace(PLACEHOLDER_ERROR_LISTNAME, name); a text holding them cannot go through
        /// string.Format, which throws FormatException on a brace pair without a number.
        /// </summary>
        public static readonly string PLACEHOLDER_ERROR_LISTNAME = "{LISTNAME}";
        public static readonly string PLACEHOLDER_ERROR_LISTLINK = "{LISTLINK}";
        public static readonly string PLACEHOLDER_ERROR_MESSAGE = "{ERROR_MESSAGE}";

        public static readonly string RESOURCE_NEXTRUN_LABELTEXT = "Nextrun_Labeltext";
        public static readonly string RESOURCE_LOCKED_LABELTEXT = "Locked_Labeltext";
        public static readonly string RESOURCE_TIMER_JOB_SECTION_HEADER_RIGHT = "Timer_Job_Section_Header_Right";
        public static readonly string RESOURCE_LASTRUN_LABELPATTERN = "LastRun_Pattern";
        public static readonly string RESOURCE_LASTDURATION_LABELPATTERN = "LastDuration_Pattern";
        public static readonly string RESOURCE_LASTMESSAGE_LABELPATTERN = "LastMesssage_Pattern";
        public static readonly string RESOURCE_LASTRUN_LABEL = "LastRun_Label";
        public static readonly string RESOURCE_LASTDURATION_LABEL = "LastDuration_Label";
        public static readonly string RESOURCE_LASTMESSAGE_LABEL = "LastMesssage_Label";
        public static readonly string RESOURCE_MESSAGE_BOX_CREATE_STRUCTURE_TEXT = "Message_Box_Text_Create_Structure";
        public static readonly string RESOURCE_MESSAGE_BOX_DELETE_ITEM_TEXT = "Message_Box_Text_Delete_Item";
        public static readonly string RESOURCE_MESSAGE_BOX_PRIMARYKEY_ISNULL_TEXT = "Message_Box_Text_PrimaryKey_IsNull";
        public static readonly string RESOURCE_CREATE_STRUCTURE_FAILED = "Error_Create_Structure_Failed";
        public static readonly string RESOURCE_CREATE_STRUCTURE_SUCCESSFUL = "Message_Create_Structure_Successful";
        public static readonly string RESOURCE_UPDATE_LIST_SUCCESSFUL = "Message_Update_Successful";
        public static readonly string RESOURCE_UPDATE_LIST_FAILED = "Error_Update_List_Failed";
        public static readonly string RESOURCE_MESSAGE_ITEM_LOCKED = "Message_Item_Locked";
        public static readonly string RESOURCE_CREATE_LIST_STRUCTURE = "Create_List_Structure";
        public static readonly string RESOURCE_VALIDATION_SUCCESSFUL = "Validation_Successful";
        public static readonly string RESOURCE_CREATE_STRUCTURE_MAPPINGFAILED = "Message_FieldMapping_CheckFailed";
        public static readonly string RESOURCE_ERROR_LISTEQUALSCONFIGLIST = "Errormessage_ListEqualsToConfigList";
        public static readonly string RESOURCE_NOSUPPORT_DOCLIB = "Message_NoSupport_DocLib";
        public static readonly string RESOURCE_NOSUPPORT_DISCLIST = "Message_NoSupport_DiscList";
        public static readonly string RESOURCE_DEMO_DESCRIPTION = "Demo_Description";
        public static readonly string RESOURCE_DEMO_CAPTION = "Demo_Caption";

        public static readonly string RESOURCE_SYNC_DESCRIPTION = "Sync_Description";
        public static readonly string RESOURCE_SYNC_CAPTION = "Sync_Caption";
        public static readonly string RESOURCE_SYNC_SECTION_DESCRIPTION = "Sync_Section_Description";
        public static readonly string RESOURCE_SYNC_CHECKBOX_TEXT = "Sync_Checkbox_Text";
        public static readonly string RESOURCE_SYNC_FAILED_TEXT = "Sync_Failed_Text";

        public static readonly string RESOURCE_EXCEPTION_ACCESSDENIED = "AccessDenied";
        public static readonly string RESOURCE_PRODUCTURL = "ProductUrl";
        public static readonly string RESOURCE_UPDATE_ACTION_TITLE = "UpdateList_Action_Title";
        public static readonly string RESOURCE_UPDATE_ACTION_DESCRIPTION = "UpdateList_Action_Description";

        /// <summary>
        /// Filled by UpdateActionControl with {0} = the list id and {1} = the configured list link;
        /// the ampersand between the two parameters is already written as &amp;amp;, and the
        /// leading ~site token stands for the current site's URL.
        /// </summary>
        public static readonly string URL_UPDATE_ACTION_URLACTION = "~site/_layouts/Syrilix/bdlcupdate.aspx?list={0}&amp;source={1}";
        /// <summary>
        /// Has no leading slash, so it resolves relative to the address of the page it is used on.
        /// </summary>
        public static readonly string URL_UPDATE_ACTION_IMAGE = "_layouts/images/Syrilix/bdlc_update.gif";

        /// <summary>
        /// {0} takes a web URL and {1} the List query value; a {0} ending in a slash would leave
        /// two slashes in a row, since the pattern adds its own.
        /// </summary>
        public static readonly string URL_PAGE_LISTSETTINGS = "{0}/_layouts/listedit.aspx?List={1}";

        /// <summary>
        /// A string can start with at most one of these prefixes because they differ from the first
        /// character; the closing colon is part of each prefix and of any match.
        /// </summary>
        public static readonly string PATTERN_DATA_CONNECTIONSTRING_WEBCONFIG = "web.config:";
        public static readonly string PATTERN_DATA_CONNECTIONSTRING_SECURESTORE = "securestore:";
        public static readonly string MESSAGE_ONE_OR_MORE_PK_DO_NOT_EXIST = "Message_One_Or_More_Primary_Keys_Do_Not_Exist";

        /// <summary>
        /// First half of a window.open call: it ends inside the opening quote of the URL and
        /// JS_WINDOWSETTINGS begins by closing it, so PREVIEW + listId + SETTINGS forms
        /// window.open('ViewImportData.aspx?List=&lt;listId&gt;','mywindow',...); the inserted
        /// value must not contain a single quote or it ends the string early.
        /// </summary>
        public static readonly string JS_WINDOWOPEN_PREVIEW = "window.open('ViewImportData.aspx?List=";
        public static readonly string JS_WINDOWSETTINGS = "','mywindow','width=942,height=580,resizable=yes,scrollbars=yes')";

        /// <summary>
        /// The three patterns share the shape Prefix_{0}_{1}; filled with the same pair of values
        /// they give different keys only through their prefixes, so the prefixes have to stay
        /// distinct.
        /// </summary>
        public static readonly string CONNECTION_STRING_KEY = "BDLCConnectionString_{0}_{1}";
        public static readonly string CONNECTION_PROVIDER_KEY = "BDLCConnectionProvider_{0}_{1}";
        public static readonly string SELECT_STATEMENT_KEY = "BDLCSelectStatement_{0}_{1}";

        public static readonly string VIEW_STATE_KEY_SHOW_POP_UP = "ShowPopUp";
        public static readonly string VIEW_STATE_KEY_CREATED = "Created";

        public static readonly string CSS_CLASS_VALIDATION_FAILED = "validationFailed";
        public static readonly string CSS_CLASS_VALIDATION_SUCCESSFUL = "validationSuccessful";

        public static readonly int TIMEOUT_DEFAULT = 30;

        public static readonly int UPDATE_INTERVAL = 60;
        public static readonly string HASPRIMARYKEY = "BDLC_primarykey";
        public static readonly string DISPLAY_TYPE = "display";
        public static readonly string DISPLAY_TYPE_PREVIEW = "preview";
        public static readonly string DISPLAY_TYPE_MAPPING = "mapping";
        /// <summary>
        /// If registered receivers are found again by name, these texts must stay exactly as they
        /// were at registration, or the receivers already registered no longer match.
        /// </summary>
        public static readonly string EVENTRECEIVER_WEBDELETE_NAME = "BDLC Web Deleting Eventreceiver";
        public static readonly string EVENTRECEIVER_SYNCHRONISATION_ITEMADDED_NAME = "BDLC ItemAdded WorkflowStarter Eventreceiver";
        public static readonly string EVENTRECEIVER_SYNCHRONISATION_ITEMUPDATED_NAME = "BDLC ItemUpdated WorkflowStarter Eventreceiver";
        public static readonly string EVENTRECEIVER_SYNCHRONISATION_ITEMDELETED_NAME = "BDLC ItemDeleted WorkflowStarter Eventreceiver";
        public static readonly string EVENTRECEIVER_SYNCHRONISATION_ITEMADDING_NAME = "BDLC ItemAdding Synchronizing Eventreceiver";
        public static readonly string EVENTRECEIVER_SYNCHRONISATION_ITEMUPDATING_NAME = "BDLC ItemUpding Synchronizing Eventreceiver";
        public static readonly string EVENTRECEIVER_SYNCHRONISATION_ITEMDELETING_NAME = "BDLC ItemDeleting Synchronizing Eventreceiver";

        /// <summary>
        /// These match the list and source parameters of URL_UPDATE_ACTION_URLACTION; Source
        /// differs in case, which a case-insensitive lookup such as HttpRequest.QueryString treats
        /// as the same name.
        /// </summary>
        public static readonly string URL_QUERY_LISTID = "list";
        public static readonly string URL_QUERY_SOURCE = "Source";

        public static readonly string CSS_UPDATE_FAILED = "updateFailed";
        public static readonly string CSS_UPDATE_SUCCESS = "updateSuccessful";

        /// <summary>
        /// If a key list is split on both characters, "Id;Year" and "Id,Year" give the same two
        /// parts, Id and Year.
        /// </summary>
        public static readonly char PRIMARY_KEY_SEPARATOR = ';';
        public static readonly char PRIMARY_KEY_SEPARATOR_ALT = ',';

        /// <summary>
        /// Same value as FIELD_INTERNAL_NAME_PREFIX; the COLUMN_BDLC_* and INTERNAL_FIELD_NAME_*
        /// values begin with it, so a prefix test matches them, while an ordinal test does not
        /// match names written as Bdlc or BDLC.
        /// </summary>
        public static readonly string INTERNAL_NAME_PREFIX = "bdlc";
        public static readonly string TITLE_FIELD_INTERNAL_NAME = "Title";
        public static readonly string ERROR_PRIMARY_KEY_DOESNT_EXIST = "Error_Primary_Key_Does_Not_Exist";
        public static readonly string UPDATE_NO_PRIMARY_RESULT = "Update_No_Primary_Key_Result";
        internal static readonly string COLUMN_BDLC_GUID = "bdlcGuid";
        internal static readonly string COLUMN_BDLC_ID = "bdlcId";

        /// <summary>
        /// Puts one root element around the batch results: an XML parser accepts only one top-level
        /// element, so {0} filled with several result elements becomes readable as one document.
        /// </summary>
        public static readonly string BATCH_SURROUNDING = "<BdlcResult>{0}</BdlcResult>";
        /// <summary>
        /// OnError="Continue" makes the batch continue after a failing method and report each error
        /// in its result ("Return" would stop at the first failing method).
        /// </summary>
        public static readonly string BATCH_FORMAT = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ows:Batch OnError=\"Continue\">{0}</ows:Batch>";
        /// <summary>
        /// Placeholders are {0} method ID, {1} the list in SetList, {2} the ID variable, {3} the
        /// Cmd variable and {4} further SetVar elements; with METHOD_DELETE_ID, a list id, 7 and
        /// METHOD_DELETE_SETVAR_CMD it gives &lt;Method ID="Delete
        /// Item"&gt;&lt;SetList&gt;list&lt;/SetList&gt;&lt;SetVar
        /// Name="ID"&gt;7&lt;/SetVar&gt;&lt;SetVar
        /// Name="Cmd"&gt;Delete&lt;/SetVar&gt;&lt;/Method&gt;.
        /// </summary>
        public static readonly string METHOD_FORMAT = "<Method ID=\"{0}\"><SetList>{1}</SetList><SetVar Name=\"ID\">{2}</SetVar><SetVar Name=\"Cmd\">{3}</SetVar>{4}</Method>";
        public static readonly string METHOD_DELETE_ID = "Delete Item";
        public static readonly string METHOD_DELETE_SETVAR_CMD = "Delete";
        /// <summary>
        /// For a new item the ID variable holds the text New instead of a number, and Cmd is Save,
        /// the same command the update entries use.
        /// </summary>
        public static readonly string METHOD_NEW_SETVAR_ID = "New";
        public static readonly string METHOD_NEW_SETVAR_CMD = "Save";
        public static readonly string METHOD_UPDATE_ID = "Update Item";
        public static readonly string METHOD_UPDATE_SETVAR_CMD = "Save";
        /// <summary>
        /// Separate limits for the fill, delete and update batches; delete uses 500, a tenth of the
        /// other two.
        /// </summary>
        public static readonly int ROW_LIMIT_INDEX_BATCH_FILL = 5000;
        public static readonly int ROW_LIMIT_INDEX_BATCH_DELETE = 500;
        public static readonly int ROW_LIMIT_INDEX_BATCH_UPDATE = 5000;

        /// <summary>
        /// Same text as METHOD_ERROR_TAG in the DataConversion region, so changing only one leaves
        /// the two naming different elements.
        /// </summary>
        public static readonly string ERROR_TEXT_NODE_NAME = "ErrorText";
        public static readonly int ROW_LIMIT_SHAREWAREMODE = 25;

        public static readonly string NAME_MAPPEDNAME = "MappedName";
        /// <summary>
        /// A double keeps 15 significant decimal digits through a round trip from text, so digits
        /// past the fifteenth cannot be relied on.
        /// </summary>
        public static readonly int MAXIMUM_DIGITS_FLOAT = 15;
        public static readonly string ERROR_OPENING_PREVIEW_FORM = "Error_Opening_Preview_Form";
        public static readonly string MESSAGE_LOAD_COMPLETED = "Message_Load_Completed";
        public static readonly string MESSAGE_TOP_ROWS_DISPLAYED = "Message_Top_Rows_Displayed";
        public static readonly string ERROR_LOADING_DATA_FOR_PREVIEW = "Error_Loading_Data_For_Preview";
        public static readonly string MESSAGE_FIELDMAPPING_POPUP_ADVISE = "Message_FieldMapping_Popup_Advise";
        public static readonly string MESSAGE_FIELDMAPPING_PREVIEW_FAILED = "Message_FieldMapping_Preview_Failed";
        public static readonly string MESSAGE_FIELDMAPPING_PREVIEW_TITLE = "Message_FieldMapping_PreviewTitle";



        public static readonly string LIST = "List";
        /// <summary>
        /// FORMAT_CENTER, FONT_SUCCESS and FONT_FAILED insert {0} into HTML as it is, so text that
        /// is not markup needs HTML encoding first; e.g. FONT_FAILED with Error gives
        /// &lt;b&gt;&lt;FONT COLOR='#FF0000'&gt;Error&lt;/FONT&gt;&lt;/b&gt;.
        /// </summary>
        public static readonly string FORMAT_CENTER = "<center>{0}</center>";
        public static readonly string FONT_SUCCESS = "<b><FONT COLOR='#348017'>{0}</FONT></b>";
        public static readonly string FONT_FAILED = "<b><FONT COLOR='#FF0000'>{0}</FONT></b>";
        public static readonly string LINE_BREAK = "</br>";
        public static readonly string NAME_SPTYPE = "SPType";
        public static readonly string INVALID_QUERYSTRING = "InvalidQueryString";
        public static readonly string LISTEDIT = "listedit.aspx?List=";

        #region GUIDs 

        /// <summary>
        /// Static readonly fields initialize in textual order, so BDLC_LIST_FEATURE_ID is already
        /// set here; declared below this line it would still be null, new Guid would throw and the
        /// class would fail with TypeInitializationException.
        /// </summary>
        public static readonly Guid BDLC_FEATURE_ID = new Guid(BDLC_LIST_FEATURE_ID);
        #endregion

        #region Field InternalNames
        public static readonly string FIELD_INTERNAL_NAME_PREFIX = "bdlc";
        /// <summary>
        /// LinkTitle and LinkTitleNoMenu are SharePoint's computed display forms of the Title
        /// field.
        /// </summary>
        public static readonly string FIELD_LINKTITLE = "LinkTitle";
        public static readonly string FIELD_LINKTITLENOMENU = "LinkTitleNoMenu";
        public static readonly string FIELD_TITLE = "Title";

        /// <summary>
        /// LinkFilename and LinkFilenameNoMenu are computed document-library fields that show the
        /// file name.
        /// </summary>
        public static readonly string FIELD_LINKFILENAME = "LinkFilename";
        public static readonly string FIELD_LINKFILENAMENOMENU = "LinkFilenameNoMenu";
        public static readonly string FIELD_FILENAME = "Name";


        #endregion

        #region DataConversion
        /// <summary>
        /// FileLeafRef is the SharePoint field holding an item's file name with its extension.
        /// </summary>
        public static readonly string FIELD_FILELEAFREF = "FileLeafRef";
        public static readonly string NAME_SOURCETYPE = "SourceType";
        public static readonly string MESSAGE_CONNECTION_TO_DATA_TABLE = "Message_Connection_To_Data_Table";
        public static readonly string RESOURCE_UPDATE_RESULT = "Update_Result";
        public static readonly string RESOURCE_UPDATE_RESULT_ERRORS = "Update_ResultWithErrors";
        /// <summary>
        /// The delete and new tags equal METHOD_DELETE_SETVAR_CMD and METHOD_NEW_SETVAR_ID, and the
        /// error tag equals ERROR_TEXT_NODE_NAME.
        /// </summary>
        public static readonly string METHOD_DELETE_TAG = "Delete";
        public static readonly string METHOD_NEW_SETVAR_TAG = "New";
        public static readonly string METHOD_UPDATE_TAG = "Update";
        public static readonly string METHOD_ERROR_TAG = "ErrorText";
        /// <summary>
        /// Wraps {0} in a CDATA section so markup characters in it stay literal; a value that
        /// itself contains ]]&gt; would close the section early.
        /// </summary>
        public static readonly string PATTERN_CDATA = "<![CDATA[{0}]]>";
        public static readonly string RESOURCE_DATASOURCE_FIELDNAME = "Message_FieldMapping_Preview_FieldName";
        public static readonly string RESOURCE_DATASOURCE_TYPENAME = "Message_FieldMapping_Preview_FieldType";
        public static readonly string RESOURCE_TARGET_INTERNALNAME = "Message_FieldMapping_Preview_InternalColumnName";
        public static readonly string RESOURCE_TARGET_DISPLAYNAME = "Message_FieldMapping_Preview_ColumnDisplayName";
        public static readonly string RESOURCE_TARGET_TYPENAME = "Message_FieldMapping_Preview_ColumnType";
        public static readonly string RESOURCE_DATASOURCE = "Message_FieldMapping_Preview_DataSource";
        public static readonly string RESOURCE_SHAREPOINTLIST = "Message_FieldMapping_Preview_SharePointList";
        /// <summary>
        /// Lower-case forms; an ordinal comparison of FIELDNAME_TITLE with FIELD_TITLE fails unless
        /// case is ignored.
        /// </summary>
        public static readonly string FIELDNAME_TITLE = "title";
        public static readonly string FIELDNAME_ATTACHMENTS = "attachments";
        public static readonly string TEXT_PRIMARYKEY = "PrimaryKey";
        #endregion

        public static readonly string PATTERN_LINEFEED = "<br />";

        //**********************************************************************
        //**********************BDLCConfigurationList***************************
        //**********************************************************************

        public static readonly string BDLC_CONFIGURATION_LIST_INTERNALNAME = "BdlcConfigurationList";
        /// <summary>
        /// {0} takes the detail, e.g. Timeout gives: The configuration could not be read properly:
        /// 'Timeout'.
        /// </summary>
        public static readonly string INVALID_CONFIGURATION_MESSAGE = "The configuration could not be read properly: '{0}'";

        /// <summary>
        /// Holds the same Guid as the text BDLC_CONFIGURATION_LIST_FEATURE_ID below, parsed on its
        /// own, so the two have to be changed together.
        /// </summary>
        public static readonly Guid BDLC_CONFIGURATION_LIST_FEATURE_UID = new Guid("eeb13e81-8109-496f-bb62-e749674cfe39");
        /// <summary>
        /// A string, while BDLC_CONFIGURATION_LIST_TEMPLATE_TYPE is an int, so comparing either
        /// with a template number needs a conversion on one side.
        /// </summary>
        public static readonly string DOCUMENT_TEMPLATE_TYPE = "100";
        public static readonly int BDLC_CONFIGURATION_LIST_TEMPLATE_TYPE = 15560;
        public static readonly string BDLC_CONFIGURATION_LIST_FEATURE_ID = "eeb13e81-8109-496f-bb62-e749674cfe39";

        public static readonly string INTERNAL_FIELD_NAME_CONNECTIONPROVIDER = "bdlcConnectionProvider";
        public static readonly string INTERNAL_FIELD_NAME_TIMEOUT = "bdlcTimeout";
        public static readonly string INTERNAL_FIELD_NAME_SYNC = "bdlcSync";
        public static readonly string INTERNAL_FIELD_NAME_RESTRICTUPDATE_MANUAL = "bdlcRestrictManualUpdate";

        public static readonly int MAX_LENGTH = 241;

        //SharePoint List Connector
        public static readonly string BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_NAME = "Syrilix SharePoint 2007 List Provider";
        public static readonly string BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_VALUE = "Syrilix.SharePointListProvider";
        /// <summary>
        /// A sample connection string of semicolon-separated Key=Value pairs with placeholder
        /// values; it begins with BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_PATTERN_START, so a
        /// StartsWith test with that value recognises it.
        /// </summary>
        public static readonly string BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_PATTERN =
            "WebSiteUrl=http://yourserver/;List=YourListIdOrYourListName;ViewId=;Login=yourdomain\\yourusername;Password=yourpassword;";
        public static readonly string BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_PATTERN_START = "WebSiteUrl";
        public static readonly string BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_PATTERN_PRIMARYKEY = "ID";

        public static readonly string RESOURCES_VALIDATION_L2CONNECTION_SUCCESS = "Message_Validation_L2Connection_Success";

        /// <summary>
        /// Single-character strings for the two decimal separators; e.g. replacing
        /// NumberSeparatorComma with NumberSeparatorPoint turns 1,5 into 1.5.
        /// </summary>
        public static readonly string NumberSeparatorComma = ",";
        public static readonly string NumberSeparatorPoint = ".";


    }
}
