/*
 * Uses the same product id and version as LicenseValidator, but ties the license check to the
 * feature id of the SP2013 app solution.
 */
using System;
using Syrilix.SharePoint.Base.License;

namespace Syrilix.SharePoint.UI.Administration.Lists.License
{
    /// <summary>
    /// LicenseValidator for use with the Core <strong>App</strong> (SP2013) Solution.
    /// </summary>
    class LicenseValidatorApp : ProductLicenseValidator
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
            // The id is parsed on each read, so a malformed constant surfaces as FormatException
            // when the base class asks for the feature.
            get { return new Guid(Constants.BDLC_LIST_FEATURE_ID_APP); }
        }

        public string GetCurrentVersionAsString
        {
            get { return ProductVersion.ToString(); }
        }
    }
}
