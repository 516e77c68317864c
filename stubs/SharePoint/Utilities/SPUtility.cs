// Stand-in for SharePoint's SPUtility: localized resource strings (read from Resources/<file>.resx
// beside the running assemblies), ISO 8601 dates and e-mail (written through System.Net.Mail to
// the web application's outgoing mail pickup folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Xml;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        private const string ResourcePrefix = "$Resources:";
        private static readonly Dictionary<string, Dictionary<string, string>> _resourceFiles =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Resolves "$Resources:key" from the default file's neutral .resx (the only one there is,
        /// so the language makes no difference); any other text, or a key the file lacks, is
        /// returned unchanged.
        /// </summary>
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            if (source == null || !source.StartsWith(ResourcePrefix, StringComparison.Ordinal))
                return source;
            string key = source.Substring(ResourcePrefix.Length);

            // Beside the running assemblies: the application's folder first, then each loaded assembly's folder.
            var folders = new List<string> { AppDomain.CurrentDomain.BaseDirectory };
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location))
                    continue;
                string folder = Path.GetDirectoryName(assembly.Location);
                if (!folders.Exists(f => string.Equals(f.TrimEnd(Path.DirectorySeparatorChar), folder, StringComparison.Ordinal)))
                    folders.Add(folder);
            }
            foreach (string folder in folders)
            {
                Dictionary<string, string> entries = Load(Path.Combine(folder, "Resources", defaultResourceFile + ".resx"));
                string value;
                if (entries != null && entries.TryGetValue(key, out value))
                    return value;
            }
            return source;
        }

        /// <summary>The date as SharePoint's ISO 8601 text, e.g. "2010-03-04T05:06:07Z" (no time zone conversion).</summary>
        public static string CreateISO8601DateTimeFromSystemDateTime(DateTime dtValue)
        {
            return dtValue.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sends an HTML mail from the web's application: it is written as an .eml file into the
        /// application's OutgoingMailPickupDirectory. False when none is set or the mail cannot
        /// be sent (e.g. a malformed address), as SharePoint answers.
        /// </summary>
        public static bool SendEmail(SPWeb web, bool fAppendHtmlTag, bool fHtmlEncode, string to, string subject, string htmlBody)
        {
            Administration.SPWebApplication application = web.Site.WebApplication;
            if (string.IsNullOrEmpty(application.OutgoingMailPickupDirectory))
                return false;
            string body = fHtmlEncode ? System.Web.HttpUtility.HtmlEncode(htmlBody) : htmlBody;
            if (fAppendHtmlTag)
                body = "<html><body>" + body + "</body></html>";
            try
            {
                using (var message = new MailMessage("SharePoint@" + new Uri(application.Url).Host, to, subject, body) { IsBodyHtml = true })
                using (var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = application.OutgoingMailPickupDirectory })
                {
                    client.Send(message);
                }
                return true;
            }
            catch (Exception exception) when (exception is FormatException || exception is ArgumentException || exception is SmtpException)
            {
                return false;
            }
        }

        private static Dictionary<string, string> Load(string path)
        {
            lock (_resourceFiles)
            {
                Dictionary<string, string> entries;
                if (_resourceFiles.TryGetValue(path, out entries))
                    return entries;
                if (File.Exists(path))
                {
                    entries = new Dictionary<string, string>(StringComparer.Ordinal);
                    var document = new XmlDocument { XmlResolver = null };
                    document.Load(path);
                    foreach (XmlElement data in document.SelectNodes("/root/data"))
                    {
                        XmlNode value = data.SelectSingleNode("value");
                        if (data.GetAttribute("type").Length == 0 && value != null)
                            entries[data.GetAttribute("name")] = value.InnerText;
                    }
                }
                _resourceFiles[path] = entries;
                return entries;
            }
        }
    }
}
