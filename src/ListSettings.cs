using System;
using System.Collections.Generic;

namespace Syrilix.SharePoint.UI.Administration.Lists
{
    #region ListSettings Class for Displaying Settings in the timerjob

    /// <summary>
    /// Serializable Properties for Displaying the List Settings for e.g. Timerjob-List-Column
    /// </summary>
    public class ListSettings
    {
        /// <summary>
        /// Stored settings of one list for display. The readonly fields can be set only by the
        /// constructors. The parameterless one leaves them at their defaults, such as a null
        /// ConnectionString and ListId equal to Guid.Empty.
        /// </summary>
        public int DelayUntilUnlock { get; set; }

        public readonly string ConnectionString;
        public readonly string Provider;
        public readonly string SelectStatement;
        public readonly string PrimaryKeys;

        public readonly Guid WebId;
        public readonly Guid ListId;

        public readonly bool HasTimerJob;
        public readonly bool Sync;
        public readonly bool AllowManualUpdates;

        [Obsolete("no function at all")]
        public bool ListCreated;

        /// <summary>
        /// This is true from the parameterless constructor and false from every other one, which
        /// tells a placeholder from a filled instance.
        /// </summary>
        public bool? Empty;
        public bool Locked;
        /// <summary>
        /// It is derived from Provider in every constructor, and a null Provider gives false.
        /// </summary>
        public readonly bool IsL2Provider;

        public string TimeOut;
        public string Interval;

        public DateTime NextRun;

        public string LastMessage;
        public string LastDuration;
        public DateTime LastRun;

        public string EmailAddress { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }

        /// <summary>
        /// Default for ListSettings Initialization to assing the default values
        /// </summary>
        public ListSettings() 
        {
            // Every other member keeps its type default here: strings are null, dates are
            // DateTime.MinValue and flags are false.
            Empty = true;
        }

        /// <summary>
        /// Constructs a new Instance of the ListSettings Class used for the HasTimerJob-Field
        /// </summary>
        /// <param name="connectionString">The stored ConnectionString for the System </param>
        /// <param name="provider">The stored Provider-Alias used in the Datasource</param>
        /// <param name="selectStatement">The stored SELECT-Statement describing the Selected elements</param>
        /// <param name="primaryKeys">The stored PrimaryKeys for identifying elements</param>
        /// <param name="webId">The Web-ID used for this List</param>
        /// <param name="listId">The List-ID used for this List</param>
        /// <param name="hasTimerJob">Does the List have a linked TimerJob?L</param>
        /// <param name="sync">The sync flag (false == Delete by List-Update)</param>
        /// <param name="locked">Is the list column initialized </param>
        [Obsolete("This Constructor is deprecated!")]
        public ListSettings(string connectionString, string provider, string selectStatement, string primaryKeys, Guid webId, Guid listId, bool hasTimerJob, bool sync, bool locked)
        {
            // A null connection string, select statement or primary keys becomes empty, but
            // Provider is kept as given and may be null.
            ConnectionString = connectionString ?? String.Empty;
            Provider = provider;
            SelectStatement = selectStatement ?? String.Empty;
            PrimaryKeys = primaryKeys ?? String.Empty;
            WebId = webId;
            ListId = listId;
            HasTimerJob = hasTimerJob;
            // This constructor receives neither a timeout nor an interval, so both come from
            // constants as text.
            TimeOut = Constants.TIMEOUT_DEFAULT.ToString();
            ListCreated = true;
            Sync = sync;
            Empty = false;
            Locked = locked;
            IsL2Provider = Provider == Constants.BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_VALUE;
            AllowManualUpdates = true;

            // TimerJob Properties
            NextRun = DateTime.MinValue;
            Interval = Constants.UPDATE_INTERVAL.ToString();
            LastDuration = String.Empty;
            LastMessage = String.Empty;
            LastRun = DateTime.MinValue;
        }

        /// <summary>
        /// Constructs a new Instance of the ListSettings Class used for the HasTimerJob-Field
        /// </summary>
        /// <param name="connectionString">The stored ConnectionString for the System </param>
        /// <param name="provider">The stored Provider-Alias used in the Datasource</param>
        /// <param name="selectStatement">The stored SELECT-Statement describing the Selected elements</param>
        /// <param name="primaryKeys">The stored PrimaryKeys for identifying elements</param>
        /// <param name="webId">The Web-ID used for this List</param>
        /// <param name="listId">The List-ID used for this List</param>
        /// <param name="hasTimerJob">Does the List have a linked TimerJob?L</param>
        /// <param name="listCreated">Whether the list was already used by CALRIRIX</param>
        [Obsolete("This Constructor is deprecated!")]
        public ListSettings(string connectionString, string provider, string selectStatement, string primaryKeys, Guid webId, Guid listId, bool hasTimerJob, bool listCreated, string timeOut, bool sync, bool locked, bool allowManualUpdates)
        {
            // Unlike the other constructors, ListCreated is taken from the caller here rather than
            // set to true.
            ConnectionString = connectionString ?? String.Empty;
            Provider = provider;
            SelectStatement = selectStatement ?? String.Empty;
            PrimaryKeys = primaryKeys ?? String.Empty;
            WebId = webId;
            ListId = listId;
            HasTimerJob = hasTimerJob;
            ListCreated = listCreated;
            // The timeout is stored as given, and null stays null.
            TimeOut = timeOut;
            Sync = sync;
            Empty = false;
            Locked = locked;
            IsL2Provider = Provider == Constants.BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_VALUE;
            AllowManualUpdates = allowManualUpdates;

            // TimerJob Properties
            NextRun = DateTime.MinValue;
            Interval = Constants.UPDATE_INTERVAL.ToString();
            LastDuration = String.Empty;
            LastMessage = String.Empty;
            LastRun = DateTime.MinValue;
        }

        /// <summary>
        /// Constructs a new Instance of the ListSettings Class used for the HasTimerJob-Field
        /// </summary>
        /// <param name="connectionString">The stored ConnectionString for the System </param>
        /// <param name="provider">The stored Provider-Alias used in the Datasource</param>
        /// <param name="selectStatement">The stored SELECT-Statement describing the Selected elements</param>
        /// <param name="primaryKeys">The stored PrimaryKeys for identifying elements</param>
        /// <param name="webId">The Web-ID used for this List</param>
        /// <param name="listId">The List-ID used for this List</param>
        /// <param name="hasTimerJob">Does the List have a linked TimerJob?L</param>
        /// <param name="sync">The sync flag (false == Delete by List-Update)</param>
        /// <param name="locked">Is the list column initialized </param>
        /// <param name="timeOut">The specific timeout sent to the SQL-Service server</param>
        /// <param name="interval">Update Interval in seconds</param>
        /// <param name="nextRun">The Timestamp, when the next run will be executet</param>
        public ListSettings(string connectionString, string provider, string selectStatement, string primaryKeys, Guid webId, Guid listId, bool hasTimerJob, bool sync, bool locked, string timeOut, string interval, DateTime nextRun)
        {
            ConnectionString = connectionString ?? String.Empty;
            Provider = provider;
            SelectStatement = selectStatement ?? String.Empty;
            PrimaryKeys = primaryKeys ?? String.Empty;
            WebId = webId;
            ListId = listId;
            HasTimerJob = hasTimerJob;
            // The timeout and interval strings are stored as given, including null.
            TimeOut = timeOut;
            ListCreated = true;
            Sync = sync;
            Empty = false;
            Locked = locked;
            IsL2Provider = Provider == Constants.BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_VALUE;
            AllowManualUpdates = true;

            // TimerJob Properties
            Interval = interval;
            NextRun = nextRun;
            LastDuration = String.Empty;
            LastMessage = String.Empty;
            LastRun = DateTime.MinValue;
        }

        /// <summary>
        /// Constructs a new Instance of the ListSettings Class used for the HasTimerJob-Field
        /// </summary>
        /// <param name="connectionString">The stored ConnectionString for the System </param>
        /// <param name="provider">The stored Provider-Alias used in the Datasource</param>
        /// <param name="selectStatement">The stored SELECT-Statement describing the Selected elements</param>
        /// <param name="primaryKeys">The stored PrimaryKeys for identifying elements</param>
        /// <param name="webId">The Web-ID used for this List</param>
        /// <param name="listId">The List-ID used for this List</param>
        /// <param name="hasTimerJob">Does the List have a linked TimerJob?L</param>
        /// <param name="sync">The sync flag (false == Delete by List-Update)</param>
        /// <param name="locked">Is the list column initialized </param>
        /// <param name="timeOut">The specific timeout sent to the SQL-Service server</param>
        /// <param name="allowManualUpdates">Whether Manual Updates are allowed inside CALRIRIX</param>
        /// <param name="interval">Update Interval in seconds</param>
        /// <param name="nextRun">The Timestamp, when the next run will be executet</param>
        /// <param name="lastRun">The Timestamp for the last Run</param>
        /// <param name="lastDuration">Duration of the last run</param>
        /// <param name="lastMessage">Status-Message of the last run</param>
        public ListSettings(string connectionString, string provider, string selectStatement, string primaryKeys, Guid webId, Guid listId, bool hasTimerJob, string timeOut, bool sync, bool locked, bool allowManualUpdates, int interval, DateTime nextRun, DateTime lastRun, string lastDuration, string lastMessage)
        {
            // Here interval is an int, and int.MinValue marks "no interval" and becomes an empty
            // string. For example, 300 gives "300".
            ConnectionString = connectionString ?? String.Empty;
            Provider = provider;
            SelectStatement = selectStatement ?? String.Empty;
            PrimaryKeys = primaryKeys ?? String.Empty;
            WebId = webId;
            ListId = listId;
            HasTimerJob = hasTimerJob;
            TimeOut = timeOut;
            Sync = sync;
            Empty = false;
            Locked = locked;
            IsL2Provider = Provider == Constants.BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_VALUE;
            AllowManualUpdates = allowManualUpdates;

            // TimerJob Properties
            Interval = interval != int.MinValue ? interval.ToString() : string.Empty;
            NextRun = nextRun;
            ListCreated = true;
            LastRun = lastRun;
            // The last-run values are stored as given here. The other constructors start them
            // empty and at DateTime.MinValue.
            LastMessage = lastMessage;
            LastDuration = lastDuration;
        }        
    }
    #endregion
}
