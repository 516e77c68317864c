// Host example: plays SharePoint's part for one list. It makes a stand-in site collection with an
// empty custom list and then does what a user does on the product's list settings and update
// pages: save the settings, check connection, statement and keys, create the list structure,
// preview the field mapping, update the list; then the timer service runs the background update
// once, and with column=value pairs write-back is turned on and an item with those values is added
// to the list and deleted again. It prints what each step returned.
// Usage: Example.exe <provider> <connection string> <select statement> <primary keys> [column=value ...]
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Syrilix.SharePoint.UI.Administration.Lists;
using Syrilix.SharePoint.UI.Administration.Lists.Controls;
using Syrilix.SharePoint.UI.Administration.Lists.DataLayer;
using Syrilix.SharePoint.UI.Administration.Lists.FieldMapping;
using Syrilix.SharePoint.UI.Administration.Lists.TimerJob;

namespace Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Usage: Example.exe <provider> <connection string> <select statement> <primary keys> [column=value ...]");
                return 2;
            }
            string provider = args[0], connectionString = args[1], select = args[2], keys = args[3];
            string[] pairs = args.Skip(4).ToArray();
            try
            {
                // SharePoint's part: a site collection with an empty custom list, and a request on its web.
                SPSite created = SPWebApplication.Lookup(new Uri("http://localhost")).Sites.Add("/sites/example", "DOMAIN\\owner", "owner@example.com");
                using (var site = new SPSite(created.ID))
                {
                    SPWeb web = site.RootWeb;
                    SPList list = web.Lists[web.Lists.Add("Example", string.Empty, SPListTemplateType.GenericList)];
                    SPContext.Current = SPContext.GetContext(web);
                    Console.WriteLine("Site {0}, list '{1}' ({2} items)", web.Url, list.Title, list.ItemCount);

                    // The list settings page: save (background update every 60 minutes, first run due now;
                    // write-back when column=value pairs are given), then the check buttons.
                    var settings = new ListSettings(connectionString, provider, select, keys, web.ID, list.ID, true, pairs.Length > 0, false,
                                                    Constants.TIMEOUT_DEFAULT.ToString(), "60", DateTime.Now.AddMinutes(-1));
                    var logic = new BusinessDataListConnectorLogic();
                    logic.Init(web, list);
                    logic.SaveSettings(settings, false);
                    Console.WriteLine("Settings saved.");
                    Console.WriteLine("Providers offered: " + string.Join(", ", Helpers.GetFacoryProviders().Select(p => p.Value)));

                    var access = new ImpersonatedDataAccess(connectionString, provider, select, Helpers.GetPrimaryKeyFieldNamesAsArray(keys),
                                                            new CultureInfo((int)web.Language), Constants.TIMEOUT_DEFAULT);
                    access.ValidateConnection();
                    Console.WriteLine("Connection: " + access.GetConnectionInformation());
                    access.ValidateSelectStatement();
                    Console.WriteLine("Select statement: valid");
                    BusinessDataListConnectorLogic.CheckEnteredPrimaryKeys(settings, (int)web.Language);
                    Console.WriteLine("Primary keys: valid");

                    // "Create list structure".
                    logic.ExpandList(settings);
                    SPField[] fields = list.Fields.Cast<SPField>()
                        .Where(f => !f.Hidden && !f.ReadOnlyField && f.Group != "_Hidden" && f.Type != SPFieldType.Attachments).ToArray();
                    Console.WriteLine("Created structure:");
                    foreach (SPField field in fields)
                        Console.WriteLine("  {0} ({1}, {2})", field.InternalName, field.Title, field.TypeDisplayName);

                    // The mapping preview, as the page renders it.
                    bool failedMapping;
                    DataTable mapping = MappingPreview.GetMergedMappingTable(web, access, list.ID.ToString(), keys, out failedMapping);
                    Console.WriteLine("Mapping preview{0}:", failedMapping ? " (incomplete)" : string.Empty);
                    Console.WriteLine(Render(new HtmlTableControl(mapping)));

                    // The update page.
                    logic.Init(web, list);
                    Console.WriteLine("Update: " + logic.UpdateListNotSilenced());
                    Console.WriteLine("Items of '{0}':", list.Title);
                    foreach (SPListItem item in list.Items)
                        Console.WriteLine("  " + item.ID + ": " + string.Join("; ", fields.Select(f => f.InternalName + "=" + item[f.Id])));

                    // SharePoint's timer service runs the background update once.
                    new BdlcTimerJob("bdlc-update", site.WebApplication).Execute(Guid.NewGuid());
                    ListSettings background = logic.LoadSettings();
                    Console.WriteLine("Timer job: result '{0}', duration {1} s, next run {2}", background.LastMessage, background.LastDuration, background.NextRun);

                    if (pairs.Length > 0)
                    {
                        // Write-back: an item with the given values is added to the list, then deleted.
                        logic.EnableOrDisableWriteBack(true);
                        Console.WriteLine("Write-back on; source rows: " + access.GetData(NumberOfData.All).Rows.Count);
                        SPListItem added = list.AddItem();
                        foreach (string pair in pairs)
                            added[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
                        added.Update();
                        Console.WriteLine("Item {0} added; source rows: {1}", added.ID, access.GetData(NumberOfData.All).Rows.Count);
                        list.GetItemById(added.ID).Delete();
                        Console.WriteLine("Item {0} deleted; source rows: {1}", added.ID, access.GetData(NumberOfData.All).Rows.Count);
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Failed: " + e.Message);
                return 1;
            }
        }

        /// <summary>Runs a page request with the control on the page and returns the page's output.</summary>
        private static string Render(Control control)
        {
            var output = new StringWriter();
            var context = new HttpContext(new HttpRequest("page.aspx", "http://localhost/page.aspx", string.Empty), new HttpResponse(output));
            var page = new Page();
            page.Controls.Add(control);
            ((IHttpHandler)page).ProcessRequest(context);
            context.Response.Flush();
            return output.ToString();
        }
    }
}
