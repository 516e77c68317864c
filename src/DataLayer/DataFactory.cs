using System.Data.Common;
using Syrilix.License.Interfaces;

namespace Syrilix.SharePoint.UI.Administration.Lists.DataLayer
{
    /// <summary>
    /// Creates adapters and command builders from the same provider factory as the connection, so
    /// they match the connection's type.
    /// </summary>
    public class DataFactory
    {
        private DbProviderFactory _factory;
        private string _connectionString;

        public DataFactory(string providerName, string connectionString)
        {
            _factory = DbProviderFactories.GetFactory(providerName);
            if (_factory is ILicensable)
            {
                // allow use in it's given context because of the timer job. we don't have a web accessible at this time
                (_factory as ILicensable).ApplyLicense(string.Empty);
            }

            _connectionString = connectionString;
        }
 
        /// <summary>
        /// Each read creates a new adapter, which the caller must dispose.
        /// </summary>
        public DbDataAdapter Adapter
        {
            get
            {
                return _factory.CreateDataAdapter();
            }
        }

        /// <summary>
        /// Each read creates a new builder, which the caller must dispose.
        /// </summary>
        public DbCommandBuilder CommandBuilder
        {
            get
            {
                return _factory.CreateCommandBuilder();
            }
        }
    }

}
