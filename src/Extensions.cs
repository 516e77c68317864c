/*
 * Turns an enum value into readable text, using each member's Description attribute when it has
 * one and its name otherwise.
 */
using System;
using System.Reflection;
using System.ComponentModel;

namespace Syrilix.SharePoint.UI.Administration.Lists
{
	public static class Extensions
    {
		public static string Description(this Enum value)
		{
			// A flags value formats as "A, B", so each part is looked up on its own and the
			// results are joined again.
			string[] tokens = value.ToString().Split(',');

			var results = new string[tokens.Length];

			for (int i = 0; i < tokens.Length; i++)
			{
				var info = value.GetType().GetField(tokens[i].Trim());

				var attributes = info == null ? new DescriptionAttribute[0] : (DescriptionAttribute[])info.GetCustomAttributes(typeof(DescriptionAttribute), false);

				results[i] = attributes.Length > 0 ? attributes[0].Description : tokens[i].Trim();
			}


			return String.Join(", ", results);
		}
	}
}
