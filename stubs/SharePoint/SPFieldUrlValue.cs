// Stand-in for SharePoint's SPFieldUrlValue: a hyperlink field value, "url, description" as text
// (a comma inside the URL is doubled).
using System;

namespace Microsoft.SharePoint
{
    public class SPFieldUrlValue
    {
        public SPFieldUrlValue()
        {
        }

        public SPFieldUrlValue(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
                return;
            for (int i = 0; i < fieldValue.Length; i++)
            {
                if (fieldValue[i] != ',')
                    continue;
                if (i + 1 < fieldValue.Length && fieldValue[i + 1] == ',')
                {
                    i++;
                    continue;
                }
                Url = fieldValue.Substring(0, i).Replace(",,", ",");
                Description = fieldValue.Substring(i + 1).TrimStart(' ');
                return;
            }
            Url = fieldValue.Replace(",,", ",");
        }

        public string Url { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            string url = (Url ?? string.Empty).Replace(",", ",,");
            return Description == null ? url : url + ", " + Description;
        }
    }
}
