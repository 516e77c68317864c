/*
 * Exercises the list settings logic end to end. One test saves a list's settings through
 * BusinessDataListConnectorLogic, reads them back through a second instance, and checks what lands
 * in the configuration list under the root web. The other checks that the licence is refused and
 * that the version string equals Constants.PRODUCT_VERSION. Each test builds its own site through
 * TestFarm, so they share no state.
 */
using System;
using Microsoft.SharePoint;
using Syrilix.SharePoint.UI.Administration.Lists;
using Xunit;

namespace Tests
{
    /// <summary>Configure a list, as the list settings page does.</summary>
    public class ConfigurationTests
    {
        [Fact]
        public void SaveSettingsThenLoadSettingsGivesThemBackAndStoresTheConnectionStringEncrypted()
        {
            // The list lives in a sub web. Finding the configuration list under the root web's URL
            // below therefore shows that the settings are stored at the site's root, not in the
            // list's own web.
            using (SPSite site = TestFarm.NewSite())
            using (SPWeb web = site.RootWeb.Webs.Add("sub"))
            {
                SPList list = TestFarm.NewList(web, "Customers");
                var settings = new ListSettings("Data Source=/tmp/customers.db", TestFarm.Provider, "SELECT * FROM Customers", "Id",
                                                web.ID, list.ID, false, true, false, "45", string.Empty, DateTime.MinValue);
                settings.EmailSubject = "Failed: {LISTNAME}";
                settings.EmailBody = "See {LINK}";
                var logic = new BusinessDataListConnectorLogic();
                logic.Init(web, list);
                logic.SaveSettings(settings, false);
                // This edits the stored configuration item directly after SaveSettings. The key
                // bdlcRestrictManualUpdate set to true is what makes AllowManualUpdates load as
                // false below.
                Background.EditConfigItem(list, "bdlcRestrictManualUpdate", true);

                // A fresh instance must read everything back from storage, so none of the asserted
                // values can come from the first instance's state.
                var again = new BusinessDataListConnectorLogic();
                again.Init(web, list);
                ListSettings loaded = again.LoadSettings();
                Assert.Equal("Data Source=/tmp/customers.db", loaded.ConnectionString);
                Assert.Equal("SELECT * FROM Customers", loaded.SelectStatement);
                Assert.Equal(TestFarm.Provider, loaded.Provider);
                Assert.Equal("Id", loaded.PrimaryKeys);
                Assert.True(loaded.Sync);
                Assert.Equal("45", loaded.TimeOut);
                Assert.Equal("Failed: {LISTNAME}", loaded.EmailSubject);
                Assert.Equal("See {LINK}", loaded.EmailBody);
                Assert.False(loaded.AllowManualUpdates);
                // The edited list is an ordinary customer list, not the configuration list itself,
                // so this comparison has to be false.
                Assert.False(again.ListToEditIsEqualToConfigList());

                SPList configList = site.RootWeb.GetList(site.RootWeb.ServerRelativeUrl.TrimEnd('/') + "/Lists/BdlcConfigurationList");
                Assert.True(configList.Fields.ContainsField("bdlcConnectionString"));
                Assert.True(configList.Fields.ContainsField("bdlcSelectStatement"));
                Assert.True(configList.Fields.ContainsField("bdlcListId"));
                SPListItem stored = configList.Items[0];
                Assert.Equal(list.ID.ToString(), stored["bdlcListId"].ToString(), StringComparer.OrdinalIgnoreCase);
                // LoadSettings gave back the full connection string and select statement, yet
                // neither raw text appears in the stored item, so they are not kept as plain text.
                Assert.DoesNotContain("customers.db", stored["bdlcConnectionString"].ToString());
                Assert.DoesNotContain("SELECT", stored["bdlcSelectStatement"].ToString());
            }
        }
    }

    /// <summary>Licence and version.</summary>
    public class LicenseTests
    {
        [Fact]
        public void LicenceIsRefusedSoTheProductRunsInSharewareModeAndTheVersionIsTheProducts()
        {
            string error;
            // With no licence file to be found, ValidateLicense reports the refusal as a false
            // return with its message in error rather than by throwing.
            Assert.False(BusinessDataListConnectorLogic.ValidateLicense(out error));
            Assert.Equal(Constants.PRODUCT_VERSION.ToString(), BusinessDataListConnectorLogic.GetCurrentVersionAsString());
        }
    }
}
