// Stand-in for SharePoint's batch processing (SPWeb.ProcessBatchData): applies the Save and
// Delete methods of a CAML batch to the web's lists (named by id) through the item object model
// (so item events fire) and answers one <Result ID="method id,command" Code="..."> per method,
// with an <ErrorText> when the method failed; a failing method does not stop the batch
// (OnError="Continue", as the product sends it).
using System;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

namespace Microsoft.SharePoint
{
    internal static class BatchProcessor
    {
        private const string FieldPrefix = "urn:schemas-microsoft-com:office:office#";
        private const int ItemMissing = unchecked((int)0x81020016);
        private const int InvalidArgument = unchecked((int)0x80070057);
        private const int Cancelled = unchecked((int)0x80004005);

        internal static string Process(SPWeb web, string batchXml)
        {
            var document = new XmlDocument { XmlResolver = null };
            // The batch uses the "ows:" prefix without declaring it, so it is read without namespaces.
            using (var reader = new XmlTextReader(new StringReader(batchXml)) { Namespaces = false, DtdProcessing = DtdProcessing.Prohibit })
                document.Load(reader);
            XmlElement batch = document.DocumentElement;
            if (LocalName(batch) != "Batch")
                throw new SPException("The batch data has no Batch element.");

            var results = new StringBuilder("<Results>");
            // The Batch element's OnError attribute is never read, so every method runs even under
            // OnError="Return", where SharePoint stops at the first method that fails.
            foreach (XmlNode node in batch.ChildNodes)
            {
                var method = node as XmlElement;
                if (method == null || LocalName(method) != "Method")
                    continue;
                string command = SetVar(method, "Cmd") ?? string.Empty;
                int code = 0;
                string error = null;
                int itemId = 0;
                try
                {
                    itemId = Execute(web, method, command);
                }
                catch (BatchMethodException ex)
                {
                    code = ex.Code;
                    error = ex.Message;
                }
                catch (EventCancelledException ex)
                {
                    code = Cancelled;
                    error = ex.Message;
                }
                catch (Exception ex)
                {
                    if (!(ex is SPException || ex is ArgumentException || ex is FormatException || ex is InvalidCastException || ex is OverflowException))
                        throw;
                    code = InvalidArgument;
                    error = ex.Message;
                }
                results.AppendFormat("<Result ID=\"{0}\" Code=\"{1}\">", SecurityElement.Escape(method.GetAttribute("ID") + "," + command), code);
                if (error != null)
                    results.Append("<ErrorText>").Append(SecurityElement.Escape(error)).Append("</ErrorText>");
                else if (itemId > 0)
                    results.Append("<ID>").Append(itemId).Append("</ID>");
                results.Append("</Result>");
            }
            return results.Append("</Results>").ToString();
        }

        private static int Execute(SPWeb web, XmlElement method, string command)
        {
            XmlNode setList = method.SelectSingleNode("SetList");
            if (setList == null)
                throw new BatchMethodException(InvalidArgument, "The method names no list (SetList).");
            SPList list = web.Lists.GetList(new Guid(setList.InnerText.Trim()), true);
            string id = (SetVar(method, "ID") ?? string.Empty).Trim();

            bool save = string.Equals(command, "Save", StringComparison.OrdinalIgnoreCase);
            if (save && string.Equals(id, "New", StringComparison.OrdinalIgnoreCase))
            {
                SPListItem added = list.AddItem();
                SetFields(list, added, method);
                added.Update();
                return added.ID;
            }

            bool delete = string.Equals(command, "Delete", StringComparison.OrdinalIgnoreCase);
            if (!save && !delete)
                throw new BatchMethodException(InvalidArgument, "The command '" + command + "' is not supported.");
            int itemId;
            ItemData data = int.TryParse(id, out itemId) ? list.Data.FindItem(itemId) : null;
            if (data == null)
                throw new BatchMethodException(ItemMissing, "Item does not exist. It may have been deleted by another user.");
            var item = new SPListItem(list, data);
            if (delete)
            {
                item.Delete();
                return 0;
            }
            SetFields(list, item, method);
            item.Update();
            return itemId;
        }

        /// <summary>Sets each "urn:...office#field" SetVar; a name the list has no settable field for is ignored.</summary>
        private static void SetFields(SPList list, SPListItem item, XmlElement method)
        {
            foreach (XmlNode node in method.SelectNodes("SetVar"))
            {
                string name = ((XmlElement)node).GetAttribute("Name");
                if (!name.StartsWith(FieldPrefix, StringComparison.Ordinal))
                    continue;
                FieldData field = list.Data.FindByInternalName(name.Substring(FieldPrefix.Length));
                if (field == null || field.Type == SPFieldType.Computed || field.Type == SPFieldType.Counter || field.Type == SPFieldType.ContentTypeId)
                    continue;
                item.SetValue(field, node.InnerText);
            }
        }

        private static string SetVar(XmlElement method, string name)
        {
            foreach (XmlNode node in method.SelectNodes("SetVar"))
            {
                if (((XmlElement)node).GetAttribute("Name") == name)
                    return node.InnerText;
            }
            return null;
        }

        private static string LocalName(XmlElement element)
        {
            string name = element == null ? string.Empty : element.Name;
            return name.Substring(name.IndexOf(':') + 1);
        }

        private class BatchMethodException : Exception
        {
            internal BatchMethodException(int code, string message)
                : base(message)
            {
                Code = code;
            }

            internal int Code { get; private set; }
        }
    }
}
