using System;
using System.Data.Common;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Syrilix.SharePoint.UI.Administration.Lists;

// One test at a time: under Mono, two threads that first touch System.Web together (HttpRequest and
// HttpRuntime's type initializers) can wait on each other for good, and the run hangs.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Plays SharePoint's part for the tests: a new site collection per test on the stand-in farm,
    /// lists on it, a request context, and SQLite files as external data sources.
    /// </summary>
    internal static class TestFarm
    {
        public const string Provider = "Mono.Data.Sqlite";

        public static SPSite NewSite()
        {
            SPSite site = SPWebApplication.Lookup(new Uri("http://localhost")).Sites.Add(
                "/sites/t" + Guid.NewGuid().ToString("N"), "DOMAIN\\owner", "owner@example.com");
            return new SPSite(site.ID);
        }

        public static SPList NewList(SPWeb web, string title)
        {
            return web.Lists[web.Lists.Add(title, string.Empty, SPListTemplateType.GenericList)];
        }

        /// <summary>
        /// Configures the list as the settings page does: the structure created from the source,
        /// then the settings saved; returns the product's logic initialised on the list.
        /// </summary>
        public static BusinessDataListConnectorLogic Configure(SPWeb web, SPList list, ListSettings settings)
        {
            var logic = new BusinessDataListConnectorLogic();
            logic.Init(web, list);
            logic.ExpandList(settings);
            logic.SaveSettings(settings, false);
            logic.Init(web, list);
            return logic;
        }

        /// <summary>Sets the request context for the web, as SharePoint does for a page request.</summary>
        public static void Request(SPWeb web)
        {
            SPContext.Current = SPContext.GetContext(web);
        }

        /// <summary>Makes a SQLite file in a temp folder, runs the statements on it and returns its connection string.</summary>
        public static string NewDatabase(params string[] statements)
        {
            string path = Path.Combine(Path.GetTempPath(), "bdlc-" + Guid.NewGuid().ToString("N") + ".db");
            string connectionString = "Data Source=" + path;
            Execute(connectionString, statements);
            return connectionString;
        }

        public static void Execute(string connectionString, params string[] statements)
        {
            foreach (string statement in statements)
                Execute(connectionString, statement, new object[0]);
        }

        /// <summary>Runs the statement with the values as its parameters @p0, @p1, ...</summary>
        public static void Execute(string connectionString, string statement, params object[] values)
        {
            Run(connectionString, statement, values, command => command.ExecuteNonQuery());
        }

        public static object Scalar(string connectionString, string statement)
        {
            return Run(connectionString, statement, new object[0], command => command.ExecuteScalar());
        }

        private static object Run(string connectionString, string statement, object[] values, Func<DbCommand, object> run)
        {
            DbProviderFactory factory = DbProviderFactories.GetFactory(Provider);
            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = statement;
                    for (int i = 0; i < values.Length; i++)
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = "@p" + i;
                        parameter.Value = values[i];
                        command.Parameters.Add(parameter);
                    }
                    return run(command);
                }
            }
        }
    }
}
