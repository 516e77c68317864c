// Stand-in for the maker's licensing library (Syrilix.SharePoint.Base.License).
// No licence file can exist here, so Validate always refuses: there is no key, setting or bypass.
using System;
using Syrilix.License.Base.Exceptions;

namespace Syrilix.SharePoint.Base.License
{
    /// <summary>
    /// Validates the licence of a product; the product names itself through the abstract members.
    /// </summary>
    public abstract class ProductLicenseValidator
    {
        protected abstract string ProductId { get; }

        protected abstract Version ProductVersion { get; }

        protected abstract Guid FeatureId { get; }

        /// <summary>
        /// Always throws <see cref="LicenseFileNotFoundException"/>: no licence file exists in this stand-in.
        /// </summary>
        public void Validate()
        {
            throw new LicenseFileNotFoundException(string.Format(
                "No licence file found for product {0} {1} (feature {2}).", ProductId, ProductVersion, FeatureId));
        }
    }
}
