/*
 * Tests data source checks, list structure creation, mapping preview and typed conversion against
 * a small SQLite Customers table. Each Source instance makes its own database and hands out
 * ListSettings and ImpersonatedDataAccess for it, so every test works on its own three rows.
 * PageRequest runs controls through a System.Web page life cycle to capture their HTML. Most tests
 * build a site with TestFarm, create a list, configure or expand it, then inspect the fields, the
 * saved settings or the returned DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Syrilix.SharePoint.UI.Administration.Lists;
using Syrilix.SharePoint.UI.Administration.Lists.Controls;
using Syrilix.SharePoint.UI.Administration.Lists.DataConversion;
using Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes;
using Syrilix.SharePoint.UI.Administration.Lists.DataLayer;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;
using Syrilix.SharePoint.UI.Administration.Lists.FieldMapping;
using Xunit;

namespace Tests
{
    /// <summary>A SQLite source of customers, the settings a settings page saves for it and a data access on it.</summary>
    internal sealed class Source
    {
        /// <summary>
        /// The five columns cover integer, text, double, date and boolean, one for each list field
        /// type that StructureTests checks.
        /// </summary>
        public const string Select = "SELECT Id, Name, Balance, Since, Active FROM Customers";

        /// <summary>
        /// As a field initializer this runs for every new Source, giving each one a new database
        /// with Ada, Bob and Cy under Ids 1 to 3.
        /// </summary>
        public readonly string ConnectionString = TestFarm.NewDatabase(
            "CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT, Balance DOUBLE, Since DATETIME, Active BOOLEAN)",
            "INSERT INTO Customers VALUES (1, 'Ada', 10.5, '2020-01-02 00:00:00', 1)",
            "INSERT INTO Customers VALUES (2, 'Bob', 20, '2021-03-04 00:00:00', 0)",
            "INSERT INTO Customers VALUES (3, 'Cy', 30.25, '2022-05-06 00:00:00', 1)");

        public ListSettings Settings(SPWeb web, SPList list, string select = Select, string keys = "Id")
        {
            // keys is the semicolon-separated primary key text, e.g. "Id;Name", while Access takes
            // the keys as an array.
            return new ListSettings(ConnectionString, TestFarm.Provider, select, keys, web.ID, list.ID, false, false, false, "30", string.Empty, DateTime.MinValue);
        }

        public ImpersonatedDataAccess Access(SPWeb web, string select = Select, string[] keys = null)
        {
            return new ImpersonatedDataAccess(web, ConnectionString, TestFarm.Provider, select, keys, new System.Globalization.CultureInfo(1033), 30);
        }
    }

    /// <summary>A page request as SharePoint serves it: the given controls run the page life cycle and render.</summary>
    internal static class PageRequest
    {
        public static string Render(params Control[] controls)
        {
            var output = new StringWriter();
            // A URL and an empty query string are enough for the page to process. The response
            // writes into the StringWriter, which is read afterwards.
            var context = new System.Web.HttpContext(new System.Web.HttpRequest("page.aspx", "http://localhost/page.aspx", string.Empty), new System.Web.HttpResponse(output));
            var page = new Page();
            foreach (Control control in controls)
                page.Controls.Add(control);
            ((System.Web.IHttpHandler)page).ProcessRequest(context);
            // Flushing pushes any buffered response output into the writer before it is read.
            context.Response.Flush();
            return output.ToString();
        }
    }

    /// <summary>Check a data source, as the settings page's validate buttons do.</summary>
    public class DataSourceCheckTests
    {
        [Fact]
        public void ConnectionInformationNamesTheDatabaseAndProviderAndTheProviderListEndsWithTheListProvider()
        {
            var source = new Source();
            using (SPSite site = TestFarm.NewSite())
            {
                TestFarm.Request(site.RootWeb);
                ImpersonatedDataAccess access = source.Access(site.RootWeb);
                access.ValidateConnection();
                access.ValidateSelectStatement();
                string information = access.GetConnectionInformation();
                // The information must contain the database file's name without its extension. For
                // "Data Source=/tmp/x.db" the check looks for "x".
                Assert.Contains(Path.GetFileNameWithoutExtension(source.ConnectionString.Substring("Data Source=".Length)), information);
                Assert.Contains("(" + TestFarm.Provider + ")", information);

                // The provider list must offer the test's provider and put the SharePoint list
                // provider last.
                List<ListItem> providers = Helpers.GetFacoryProviders();
                Assert.Contains(providers, p => p.Value == TestFarm.Provider);
                Assert.Equal(Constants.BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_VALUE, providers.Last().Value);
            }
        }

        [Fact]
        public void ADeleteStatementIsRefusedAndLeavesTheRowsAlone()
        {
            var source = new Source();
            using (SPSite site = TestFarm.NewSite())
            {
                // A leading space must not let the DELETE pass the check, and the error names the
                // statement's verb. Assert.Throws requires exactly System.Exception, not a
                // subclass.
                var error = Assert.Throws<Exception>(() => source.Access(site.RootWeb, " DELETE FROM Customers").ValidateSelectStatement());
                Assert.Contains("DELETE", error.Message);
                // All three rows remain, so the refused statement deleted nothing.
                Assert.Equal(3L, TestFarm.Scalar(source.ConnectionString, "SELECT COUNT(*) FROM Customers"));
            }
        }

        [Fact]
        public void CheckEnteredPrimaryKeysThrowsForAKeyTheSelectDoesNotReturn()
        {
            var source = new Source();
            using (SPSite site = TestFarm.NewSite())
            {
                SPList list = TestFarm.NewList(site.RootWeb, "Customers");
                TestFarm.Request(site.RootWeb);
                // Both Id and Name are returned by the select, so this call passes. A key the
                // select does not return, such as Code, is refused with the resource message.
                BusinessDataListConnectorLogic.CheckEnteredPrimaryKeys(source.Settings(site.RootWeb, list, keys: "Id;Name"), 1033);
                var error = Assert.Throws<Exception>(() => BusinessDataListConnectorLogic.CheckEnteredPrimaryKeys(source.Settings(site.RootWeb, list, keys: "Id;Code"), 1033));
                Assert.Equal(Helpers.GetResource(Constants.MESSAGE_ONE_OR_MORE_PK_DO_NOT_EXIST), error.Message);
            }
        }
    }

    /// <summary>Create the list structure from the source's columns.</summary>
    public class StructureTests
    {
        [Fact]
        public void ExpandListAddsOneFieldPerSourceColumnWithTheMappedTypeAndSavesTheSettings()
        {
            var source = new Source();
            using (SPSite site = TestFarm.NewSite())
            {
                SPWeb web = site.RootWeb;
                SPList list = TestFarm.NewList(web, "Customers");
                var logic = new BusinessDataListConnectorLogic();
                logic.Init(web, list);
                // ExpandList adds one list field per source column and saves the settings, which a
                // new logic instance reads back below.
                logic.ExpandList(source.Settings(web, list));

                // The Id column's field is named bdlcId rather than Id. As a whole number it
                // becomes a Number field with no decimals.
                SPField id = list.Fields.GetFieldByInternalName("bdlcId");
                Assert.Equal(SPFieldType.Number, id.Type);
                Assert.Equal(SPNumberFormatTypes.NoDecimal, ((SPFieldNumber)id).DisplayFormat);
                Assert.Equal(SPFieldType.Text, list.Fields.GetFieldByInternalName("Name").Type);
                Assert.Equal(SPFieldType.Number, list.Fields.GetFieldByInternalName("Balance").Type);
                Assert.Equal(SPFieldType.DateTime, list.Fields.GetFieldByInternalName("Since").Type);
                Assert.Equal(SPFieldType.Boolean, list.Fields.GetFieldByInternalName("Active").Type);
                // The Name field is also added to the list's default view.
                Assert.True(list.DefaultView.ViewFields.Exists("Name"));

                var again = new BusinessDataListConnectorLogic();
                again.Init(web, list);
                ListSettings saved = again.LoadSettings();
                Assert.Equal(Source.Select, saved.SelectStatement);
                Assert.Equal("Id", saved.PrimaryKeys);
            }
        }

        [Fact]
        public void AListHoldingAColumnTheSourceLacksEndsInFieldMappingException()
        {
            var source = new Source();
            using (SPSite site = TestFarm.NewSite())
            {
                SPWeb web = site.RootWeb;
                SPList list = TestFarm.NewList(web, "Customers");
                // Region has no matching source column, so the expansion fails with
                // FieldMappingException.
                list.Fields.Add("Region", SPFieldType.Text, false);
                var logic = new BusinessDataListConnectorLogic();
                logic.Init(web, list);
                Assert.Throws<FieldMappingException>(() => logic.ExpandList(source.Settings(web, list)));
                // The failed expansion saves nothing: the settings loaded afterwards are empty.
                Assert.True(logic.LoadSettings().Empty.Value);
            }
        }
    }

    /// <summary>Preview the field mapping, as the mapping preview page shows it.</summary>
    public class MappingPreviewTests
    {
        private static DataTable Preview(SPWeb web, SPList list, Source source, out bool failed)
        {
            // The preview pairs source columns with list fields, keyed on Id. failed reports
            // whether any column or field was left without a partner.
            return MappingPreview.GetMergedMappingTable(web, source.Access(web, keys: new[] { "Id" }), list.ID.ToString(), "Id", out failed);
        }

        [Fact]
        public void TheMergedMappingTablePairsEachSourceColumnWithItsListFieldAndRendersAsHtml()
        {
            var source = new Source();
            using (SPSite site = TestFarm.NewSite())
            {
                SPWeb web = site.RootWeb;
                SPList list = TestFarm.NewList(web, "Customers");
                // Configuring first creates the list fields, so every source column has a partner
                // and failed stays false.
                TestFarm.Configure(web, list, source.Settings(web, list));

                bool failed;
                DataTable table = Preview(web, list, source, out failed);
                Assert.False(failed);
                // Column 0 holds the source column's name and column 2 the list field's internal
                // name.
                var pairs = table.Rows.Cast<DataRow>().ToDictionary(r => r[0].ToString(), r => r[2].ToString());
                Assert.Equal("bdlcId", pairs["Id"]);
                Assert.Equal("Name", pairs["Name"]);
                Assert.Equal("Since", pairs["Since"]);
                Assert.Equal("Title", pairs["Title"]);
                // Six rows means the five source columns plus Title, which is paired with itself
                // even though the select does not return it.
                Assert.Equal(6, table.Rows.Count);

                // HtmlTableControl renders the DataTable as HTML through the page, with a header
                // cell reading "Data Source<br />Field Name".
                string html = PageRequest.Render(new HtmlTableControl(table));
                Assert.Contains("<th>Data Source<br />Field Name</th>", html);
                Assert.Contains(">bdlcId<", html);
            }
        }

        [Fact]
        public void AFieldWithoutAPartnerIsMarkedWithAQuestionMark()
        {
            var source = new Source();
            using (SPSite site = TestFarm.NewSite())
            {
                SPWeb web = site.RootWeb;
                SPList list = TestFarm.NewList(web, "Customers");
                // Without Configure the source columns have no list fields, while Region is a list
                // field with no source column.
                list.Fields.Add("Region", SPFieldType.Text, false);

                bool failed;
                DataTable table = Preview(web, list, source, out failed);
                Assert.True(failed);
                DataRow region = table.Rows.Cast<DataRow>().Single(r => r[2].ToString() == "Region");
                // A list field without a source column shows "?" on the source side, and a source
                // column without a list field shows "?" on the list side.
                Assert.Equal("?", region[0]);
                DataRow name = table.Rows.Cast<DataRow>().Single(r => r[0].ToString() == "Name");
                Assert.Equal("?", name[2]);
            }
        }
    }

    /// <summary>Typed copy of a source table.</summary>
    public class DataConverterTests
    {
        /// <summary>Field schemata by internal name, as the list provider reads them from a Fields element.</summary>
        private static Dictionary<string, Syrilix.SharePoint.UI.Administration.Lists.WebServices.FieldSchema> Schemata(string fields)
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml("<Fields>" + fields + "</Fields>");
            // Each child element of the wrapped Fields element becomes a FieldSchema, and the
            // dictionary is keyed by its InternalName.
            return doc.DocumentElement.ChildNodes.Cast<System.Xml.XmlNode>().Select(n => new Syrilix.SharePoint.UI.Administration.Lists.WebServices.FieldSchema(n)).ToDictionary(f => f.InternalName);
        }

        [Fact]
        public void ConvertGivesATableOfFieldObjectsWithThePrimaryKeySet()
        {
            var source = new Source();
            using (SPSite site = TestFarm.NewSite())
            {
                var converter = new DataConverter(new System.Globalization.CultureInfo(1033));
                // The key is passed in lower case as "id", yet the primary key column is "Id", so
                // key names are matched regardless of case.
                DataTable typed = converter.Convert(source.Access(site.RootWeb).GetData(NumberOfData.All), new[] { "id" });
                Assert.Equal(new[] { "Id" }, typed.PrimaryKey.Select(c => c.ColumnName));
                // Rows.Find works only because the conversion set PrimaryKey; the second row is
                // Bob.
                DataRow bob = typed.Rows.Find(typed.Rows[1]["Id"]);
                // Cells hold BDLCField objects, and their ToString gives the value's text.
                Assert.IsAssignableFrom<BDLCField>(bob["Name"]);
                Assert.Equal("Bob", bob["Name"].ToString());
                // Each column records its SharePoint field type in ExtendedProperties under
                // Constants.NAME_SPTYPE, so the double column Balance records Number.
                Assert.Equal(SPFieldType.Number.ToString(), typed.Columns["Balance"].ExtendedProperties[Constants.NAME_SPTYPE]);

                DataTable bySchema = converter.Convert(source.Access(site.RootWeb).GetData(NumberOfData.All), new[] { "Id" },
                                                       Schemata("<Field Name='Id' Type='Integer' /><Field Name='Name' Type='Text' />"));
                // With schemata given, only the columns they name are kept, in the order Id, Name.
                Assert.Equal(new[] { "Id", "Name" }, bySchema.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal("Id", bySchema.PrimaryKey.Single().ColumnName);
                Assert.Equal("Cy", bySchema.Rows[2]["Name"].ToString());
            }
        }

        [Fact]
        public void ConvertLeavesAReadOnlyCultureAloneAndGivesNoValueForTextThatIsNoNumber()
        {
            // Both columns hold text, so the conversion has to parse them according to the schema
            // types.
            var table = new DataTable();
            table.Columns.Add("Id", typeof(string));
            table.Columns.Add("Price", typeof(string));
            table.Rows.Add("7", "2.5");
            table.Rows.Add("8", "n/a");

            // GetCultureInfo returns a read-only culture, and the conversion must work with it as
            // it stands.
            DataTable typed = new DataConverter(System.Globalization.CultureInfo.GetCultureInfo("de-DE")).Convert(table, new[] { "Id" },
                                                                                                                 Schemata("<Field Name='Id' Type='Integer' /><Field Name='Price' Type='Number' />"));
            // "2.5" is read as two and a half and written back in the de-DE form "2,5". "n/a" is
            // not a number and becomes DBNull.
            Assert.Equal("2,5", typed.Rows[0]["Price"].ToString());
            Assert.Equal(DBNull.Value, typed.Rows[1]["Price"]);
        }
    }
}
