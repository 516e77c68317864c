using System;
using System.Data.Common;
using Syrilix.License.Interfaces;

namespace Syrilix.SharePoint.UI.Administration.Lists.DataLayer
{
    /// <summary>
    /// Wraps a provider connection created from the registered factory by provider invariant name.
    /// </summary>
    internal class DataConnection : IDisposable
    {
        private DbConnection _dbConnection;

        public DataConnection(string providerName, string connectionString)
        {           
            // Throws if the provider name is not registered in the machine configuration.
            DbProviderFactory factory = DbProviderFactories.GetFactory(providerName);
            if (factory is ILicensable)
            {
                // allow use in it's given context because of the timer job. we don't have a web accessible at this time
                (factory as ILicensable).ApplyLicense(string.Empty);
            }

            _dbConnection = factory.CreateConnection();
            _dbConnection.ConnectionString = connectionString;
        }

        public DbConnection CurrentConnection
        {
            get { return _dbConnection; }
        }

        /// <summary>
        /// required by interface IDisposable
        /// </summary>        
        public void Dispose()
        {
            // Disposing twice is harmless because the field is cleared after the first call.
            if (_dbConnection != null)
            {
                _dbConnection.Dispose();
                _dbConnection = null;
            }
        }
    }

}
