/*
 * Reads and writes field mappings stored in the list root folder's property bag, keyed by data
 * source column name. When no mapping is stored, the getters fall back to
 * Helpers.GetEncodedInternalNameByColumnName. After a stored value is read or written,
 * list.ParentWeb is disposed if it is a different object from list.Lists.Web.
 */
using System.Web.Services.Description;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Syrilix.SharePoint.UI.Administration.Lists.FieldMapping
{
	public static class PreviewMappingTable 
	{
		public static string GetMappedValue(SPList list, string key)
		{
			var rootFolder = list.RootFolder;
			if (rootFolder.Properties.ContainsKey(key))
			{
				var value = rootFolder.Properties[key].ToString();
				if (list.ParentWeb != list.Lists.Web)
				{
					list.ParentWeb.Dispose();
				}
				return value;
			}
			return Helpers.GetEncodedInternalNameByColumnName(key, true);
		}

		public static string GetMappedValue(SPList list, string key, bool appendSuffix)
		{
			var rootFolder = list.RootFolder;
			if (rootFolder.Properties.ContainsKey(key))
			{
				var value = rootFolder.Properties[key].ToString();
				if (list.ParentWeb != list.Lists.Web)
				{
					list.ParentWeb.Dispose();
				}
				return value;
			}
			return Helpers.GetEncodedInternalNameByColumnName(key, true, appendSuffix);
		}

		/// <summary>
		/// Overwrites an existing entry or adds a new one, so repeated calls with the same key keep
		/// a single value.
		/// </summary>
		public static void SetMappedValue(SPList list, string key, string value)
		{
			var rootFolder = list.RootFolder;
			if (rootFolder.Properties.ContainsKey(key))
			{
				rootFolder.Properties[key] = value;
			}
			else
			{
				rootFolder.Properties.Add(key, value);
			}

			if (list.ParentWeb != list.Lists.Web)
			{
				list.ParentWeb.Dispose();
			}
		}
	}
}
