// Stand-in for SharePoint's SPHttpUtility: HTML encoding and decoding of URL key values.
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPHttpUtility
    {
        public static string HtmlEncode(string keyOrValueToEncode)
        {
            return HttpUtility.HtmlEncode(keyOrValueToEncode);
        }

        public static string UrlKeyValueDecode(string keyOrValueToDecode)
        {
            return HttpUtility.UrlDecode(keyOrValueToDecode);
        }
    }
}
