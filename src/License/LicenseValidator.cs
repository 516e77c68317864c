/*
 * Supplies the product id, version and feature id that the inherited ProductLicenseValidator
 * checks, and exposes the version as text.
 */
using System;
using Syrilix.SharePoint.UI.Administration.Lists;
using Syrilix.SharePoint.Base.License;

namespace Syrilix.SharePoint.UI.Administration.Lists.License
{
    /// <summary>
    /// LicenseValidator for use with the Core <strong>Updater</strong> and <strong>Synchronizer</strong> Solution.
    /// </summary>
    class LicenseValidator : ProductLicenseValidator
    {
        protected override string ProductId
        {
            get { return Constants.PRODUCT_ID; }
        }

        protected override Version ProductVersion
        {
            get { return Constants.PRODUCT_VERSION; }
        }

        protected override Guid FeatureId
        {
            // The id is parsed from the constant string on each read, so a malformed constant
            // would throw FormatException here.
            get { return new Guid(Constants.BDLC_LIST_FEATURE_ID); }
        }

        public  string GetCurrentVersionAsString
        {
            // Version.ToString prints only the components that are set, so Version(1, 2, 3) gives
            // "1.2.3".
            get { return ProductVersion.ToString(); }
        }
    }
}
