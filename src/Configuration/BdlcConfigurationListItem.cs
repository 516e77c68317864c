namespace Syrilix.SharePoint.UI.Administration.Lists.Configuration
{
    #region <using>

    using System;
    using Microsoft.SharePoint;
    using Syrilix.SharePoint.UI.Administration.Lists.Logging;
    using Syrilix.SharePoint.UI.Administration.Lists.Security;

    #endregion

    #region <class BdlcConfigurationListItem>

    public class BdlcConfigurationListItem
    {
        #region <fields>

        internal const string TITLE = "Title";
        internal const string LINKTITLE_NOMENU = "LinkTitleNoMenu";
        /// <summary>
        /// PrimaryKey is stored in the same Title column as TITLE, so setting or clearing it also
        /// changes the item's title.
        /// </summary>
        internal const string PRIMARY_KEY = "Title";
        internal const string LAST_RUN = "bdlcLastRun";
        internal const string NEXT_RUN = "bdlcNextRun";
        internal const string INTERVAL = "bdlcInterval";
        internal const string RESULT = "bdlcResult";
        internal const string WEB_ID = "bdlcWebId";
        internal const string LIST_ID = "bdlcListId";
        internal const string DURATION = "bdlcDuration";
        internal const string CONNECTION_STRING = "bdlcConnectionString";
        internal const string CONNECTION_PROVIDER = "bdlcConnectionProvider";
        internal const string SELECT_STATEMENT = "bdlcSelectStatement";
        internal const string LINK_TO_LIST = "bdlcLink";
        internal const string LOCKED = "bdlcLocked";
        internal const string STRUCTURE_CREATED = "bdlcStructureCreated";
        internal const string TIMEOUT = "bdlcTimeout";
        internal const string SYNC = "bdlcSync";
        internal const string RESTRICTMANUALUPDATE = "bdlcRestrictManualUpdate";
        internal const string DELAYUNTILUNLOCK = "bdlcDelayUntilUnlock";
        internal const string EMAILADDRESS = "bdlcEmail";
        internal const string EMAILBODY = "bdlcEmailBody";
        internal const string EMAILSUBJECT = "bdlcEmailSubject";
        internal const string MAXEMAILSPERERROR = "bdlcMaxEmailsPerError";
        internal const string EMAILSPERERRORCOUNTER = "bdlcCounterEmailsPerError";

        #endregion

        #region <member>

        /// <summary>
        /// Every property reads and writes this item directly with no caching, so values set here
        /// are seen at once by other readers of the same SPListItem instance.
        /// </summary>
        private SPListItem _listItem;

        #endregion

        #region <properties>

        /// <summary>
        /// Returns the wrapped item's own UniqueId.
        /// </summary>
        public Guid ParentItemId { get { return _listItem.UniqueId; } }
        public DateTime LastRun { get { return DateTimeValue(LAST_RUN); } set { SetFieldValue(LAST_RUN, value); } }
        public string Provider { get { return StringValue(CONNECTION_PROVIDER); } set { SetFieldValue(CONNECTION_PROVIDER, value); } }
        public DateTime NextRun { get { return DateTimeValue(NEXT_RUN); } set { SetFieldValue(NEXT_RUN, value); } }
        public string PrimaryKey { get { return StringValue(PRIMARY_KEY); } set { SetFieldValue(PRIMARY_KEY, value); } }
        /// <summary>
        /// An empty field reads as int.MinValue, which every check in this class treats as "no
        /// interval"; a write is stored as a double (see SetFieldValue).
        /// </summary>
        public int Interval { get { return Int32Value(INTERVAL); } set { SetFieldValue(INTERVAL, value); } }
        public int DelayUntilUnlock { get { return Int32Value(DELAYUNTILUNLOCK); } set { SetFieldValue(DELAYUNTILUNLOCK, value); } }
        public string Result { get { return StringValue(RESULT); } set { SetFieldValue(RESULT, value); } }
        /// <summary>
        /// WebId, ListId and LinkToList have private setters and are filled only by Init.
        /// </summary>
        public string WebId { get { return StringValue(WEB_ID); } private set { SetFieldValue(WEB_ID, value); } }
        public string ListId { get { return StringValue(LIST_ID); } private set { SetFieldValue(LIST_ID, value); } }
        public int Duration { get { return Int32Value(DURATION); } set { SetFieldValue(DURATION, value); } }
        /// <summary>
        /// The column holds the output of RijndaelCiphering.Encrypt and the getter passes the
        /// stored text back through Decrypt, so a direct read of the raw field gives the stored
        /// form, not the plain text.
        /// </summary>
        public string ConnectionString { get { return RijndaelCiphering.Decrypt(StringValue(CONNECTION_STRING)); } set { SetFieldValue(CONNECTION_STRING, RijndaelCiphering.Encrypt(value)); } }
        public string SelectStatement { get { return RijndaelCiphering.Decrypt(StringValue(SELECT_STATEMENT)); } set { SetFieldValue(SELECT_STATEMENT, RijndaelCiphering.Encrypt(value)); } }
        public SPFieldUrlValue LinkToList { get { return HyperLinkValue(LINK_TO_LIST); } private set { SetFieldValue(LINK_TO_LIST, value); } }
        public bool Locked { get { return BoolValue(LOCKED); } set { SetFieldValue(LOCKED, value); } }
        public bool StructureCreated { get { return BoolValue(STRUCTURE_CREATED); } set { SetFieldValue(STRUCTURE_CREATED, value); } }
        public int Timeout { get { return Int32Value(TIMEOUT); } set { SetFieldValue(TIMEOUT, value); } }
        public bool Sync { get { return BoolValue(SYNC); } set { SetFieldValue(SYNC, value); } }
        public bool RestrictManualUpdate { get { return BoolValue(RESTRICTMANUALUPDATE); } set { SetFieldValue(RESTRICTMANUALUPDATE, value); } }

        public string EmailAddress { get { return StringValue(EMAILADDRESS); } set { SetFieldValue(EMAILADDRESS, value); } }
        public string EmailSubject { get { return StringValue(EMAILSUBJECT); } set { SetFieldValue(EMAILSUBJECT, value); } }
        public string EmailBody { get { return StringValue(EMAILBODY); } set { SetFieldValue(EMAILBODY, value); } }
        public int MaxEmailsPerError { get { return Int32Value(MAXEMAILSPERERROR); } set { SetFieldValue(MAXEMAILSPERERROR, value); } }
        public int EmailsPerErrorCounter { get { return Int32Value(EMAILSPERERRORCOUNTER); } set { SetFieldValue(EMAILSPERERRORCOUNTER, value); } }

        #endregion

        #region <constructor>

        /// <summary>
        /// The item is not checked for null; a null item fails on the first property access.
        /// </summary>
        public BdlcConfigurationListItem(SPListItem listItem)
        {
            _listItem = listItem;
        }

        #endregion

        #region <private methods>

        /// <summary>
        /// Returns DateTime.MinValue both for an empty field and for a value that cannot be cast to
        /// DateTime, so callers cannot tell the two cases apart.
        /// </summary>
        private DateTime DateTimeValue(string dateTimeField)
        {
            object dateTime = GetFieldValue(dateTimeField);
            if (dateTime == null) return DateTime.MinValue;
            try
            {
                return (DateTime)GetFieldValue(dateTimeField);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        private void SetFieldValue(string fieldName, object value)
        {
            if (value is DateTime)
            {
                if (((DateTime)value).Equals(DateTime.MinValue))
                    value = null;
            }

            if (value is int)
            {
                if (((int)value).Equals(int.MinValue))
                    value = null;
            }

            if (value is double)
            {
                if (double.IsNaN((double)value))
                    value = null;
            }

            // The null checks run first, so a nulled int falls through to the last branch and is
            // stored as null. Enums are stored by name and ints are stored as doubles, e.g. 15
            // becomes 15.0.
            object adjustedValue;
            if (value is Enum)
            {
                adjustedValue = value.ToString();
            }
            else if (value is Int32)
            {
                adjustedValue = Convert.ToDouble(value);
            }
            else
            {
                adjustedValue = value;
            }

            // Changes only the in-memory item; nothing is persisted until SaveChanges.
            _listItem[fieldName] = adjustedValue;
        }

        /// <summary>
        /// Uses a cast, not a conversion, so a stored value that is not a string gives null.
        /// </summary>
        private static string ToString(object o)
        {
            return o as string;
        }

        private string StringValue(string stringField)
        {
            return ToString(GetFieldValue(stringField));
        }

        /// <summary>
        /// An empty field gives int.MinValue; a stored double such as 15.0 converts to 15, with
        /// halves rounded to the nearest even number.
        /// </summary>
        private static int ToInt32(object o)
        {
            if (o == null) return int.MinValue;
            return Convert.ToInt32(o);
        }

        private int Int32Value(string numberField)
        {
            return ToInt32(GetFieldValue(numberField));
        }

        private object GetFieldValue(string fieldName)
        {
            return _listItem[fieldName];
        }

        private SPFieldUrlValue HyperLinkValue(string urlField)
        {
            return ToHyperlink(GetFieldValue(urlField));
        }

        /// <summary>
        /// An empty field gives null, which is why the log and email texts check LinkToList != null
        /// and fall back to ListId.
        /// </summary>
        private static SPFieldUrlValue ToHyperlink(object o)
        {
            if (o == null)
                return null;

            return new SPFieldUrlValue(o as string);
        }

        /// <summary>
        /// An empty field gives false; a stored value that is not a bool throws
        /// InvalidCastException.
        /// </summary>
        private static bool ToBoolean(object o)
        {
            if (o == null)
                return false;
            return (bool)o;
        }

        private bool BoolValue(string boolField)
        {
            return ToBoolean(GetFieldValue(boolField));
        }

        /// <summary>
        /// Null matches none of the type tests in SetFieldValue, so it is written to the field
        /// unchanged.
        /// </summary>
        private void ClearFieldValue(string fieldName)
        {
            SetFieldValue(fieldName, null);
        }

        #endregion

        #region <internal methods>

        /// <summary>
        /// Records the list's web id, list id and a link to the list, but does not save. Example: a
        /// web URL W with root folder Lists/X gives the link W/Lists/X, captioned with the list
        /// title.
        /// </summary>
        internal virtual void Init(SPList list)
        {
            SPWeb parentWeb = list.ParentWeb;
            WebId = parentWeb.ID.ToString();
            ListId = list.ID.ToString();

            string url = parentWeb.Url + "/" + list.RootFolder.Url;
            LinkToList = new SPFieldUrlValue { Description = list.Title, Url = url };
        }

        /// <summary>
        /// The finally block always sets AllowUnsafeUpdates back to false, even if Update throws.
        /// It does not restore the value the web had before the call.
        /// </summary>
        internal void SaveChanges()
        {
            try
            {
                _listItem.Web.AllowUnsafeUpdates = true;
                _listItem.Update();
            }
            finally
            {
                _listItem.Web.AllowUnsafeUpdates = false;
            }
        }

        /// <summary>
        /// Recycle moves the item to the recycle bin and does not delete it permanently; the flag
        /// is handled the same way as in SaveChanges.
        /// </summary>
        internal void Delete()
        {
            try
            {
                _listItem.Web.AllowUnsafeUpdates = true;
                _listItem.Recycle();
            }
            finally
            {
                _listItem.Web.AllowUnsafeUpdates = false;
            }
        }

        #endregion

        #region <public methods>

        public void LockAndSave()
        {
            Locked = true;
            SaveChanges();
        }

        /// <summary>
        /// Records only a start time in Result; LastRun is left for UnlockLogAndSave to set.
        /// </summary>
        public void LockLogAndSave()
        {
            Locked = true;
            Result = "Update started at " + DateTime.Now;
            SaveChanges();
        }

        public void UnlockAndSave()
        {
            Locked = false;
            SaveChanges();
        }

        /// <summary>
        /// A finished run also resets the error-mail counter, so the email limit starts over after
        /// each completed update.
        /// </summary>
        public void UnlockLogAndSave(string result)
        {
            Result = result;
            LastRun = DateTime.Now;
            Locked = false;
            EmailsPerErrorCounter = 0;
            SaveChanges();
        }

        /// <summary>
        /// Does not save; the caller must call SaveChanges.
        /// </summary>
        public void SetResultAndLastRun(string result)
        {
            Result = result;
            LastRun = DateTime.Now;
        }

        /// <summary>
        /// Logs and emails before it unlocks. NextRun is not changed, so the next scheduled run
        /// follows the existing schedule.
        /// </summary>
        public void ReleaseDelayedLock()
        {
            Logger.LogMessage(LogCategory.ConfigList, String.Format("Releasing detected lock in ListItem <{0}>.", LinkToList != null ? LinkToList.Description : ListId));
            Helpers.SendEmail(_listItem.Web, this, string.Format("Releasing detected lock in ListItem <{0}>.", LinkToList != null ? LinkToList.Description : ListId));
            Locked = false;
            SaveChanges();
        }

        /// <summary>
        /// Setting NextRun to now makes IsUpdateNecessary true once the clock moves past it,
        /// because that check uses a strict less-than.
        /// </summary>
        public void BypassDelayedLock()
        {
            Logger.LogMessage(LogCategory.ConfigList, String.Format("Releasing detected lock in ListItem <{0}> and adjusting NextRun.", LinkToList != null ? LinkToList.Description : ListId));
            Helpers.SendEmail(_listItem.Web, this, string.Format("Releasing detected lock in ListItem <{0}> and adjusting NextRun", LinkToList != null ? LinkToList.Description : ListId));
            NextRun = DateTime.Now;
            Locked = false;
            SaveChanges();
        }

        /// <summary>
        /// Locked stays true; only NextRun moves to now.
        /// </summary>
        public void BypassDelayedLockAndDontUnlock()
        {
            Logger.LogMessage(LogCategory.ConfigList, String.Format("Bypassing detected lock in ListItem <{0}>.", LinkToList != null ? LinkToList.Description : ListId));
            Helpers.SendEmail(_listItem.Web, this, string.Format("Bypassing detected lock in ListItem <{0}>.", LinkToList != null ? LinkToList.Description : ListId));
            NextRun = DateTime.Now;
            SaveChanges();
        }

        /// <summary>
        /// Does not save. An empty Interval reads as int.MinValue, which turns off
        /// IsUpdateNecessary and SetNextRun.
        /// </summary>
        public void ClearInterval()
        {
            ClearFieldValue(INTERVAL);
        }

        public void ClearDelayUntilUnlock()
        {
            ClearFieldValue(DELAYUNTILUNLOCK);
        }

        public void ClearNextRun()
        {
            ClearFieldValue(NEXT_RUN);
        }

        public void ClearPrimaryKey()
        {
            ClearFieldValue(PRIMARY_KEY);
        }

        /// <summary>
        /// Fills in defaults without saving. An empty number reads as int.MinValue and so counts as
        /// negative. Example: an empty MaxEmailsPerError becomes 10.
        /// </summary>
        internal void EnsureEmail()
        {
            if (string.IsNullOrEmpty(EmailBody)) EmailBody = Helpers.GetResource(Constants.PATTERN_ERROR_EMAILBODY);
            if (string.IsNullOrEmpty(EmailSubject)) EmailSubject = Helpers.GetResource(Constants.PATTERN_ERROR_EMAILSUBJECT);
            if (MaxEmailsPerError < 0) MaxEmailsPerError = 10;
            if (EmailsPerErrorCounter < 0) EmailsPerErrorCounter = 0;
        }

        internal void IncreaseErrorMailCounter(bool save)
        {
            // Without this reset, an empty counter would become int.MinValue + 1 rather than 1.
            if (EmailsPerErrorCounter < 0) EmailsPerErrorCounter = 0;
            EmailsPerErrorCounter += 1;
            if (save)
                SaveChanges();
        }

        /// <summary>
        /// Saves only when asked, so callers can combine this with other changes in one Update.
        /// </summary>
        internal void ReleaseErrorMailCounter(bool save)
        {
            EmailsPerErrorCounter = 0;
            if (save)
                SaveChanges();
        }

        internal void SetNextRun()
        {
            // An empty NextRun reads as DateTime.MinValue, so the loop below then steps forward
            // from year one, one Interval at a time. The result is held in memory only and needs
            // SaveChanges.
            DateTime nextRun = NextRun;
            // Each pass adds Interval minutes until the time reaches now. An empty, zero or
            // negative Interval (scheduling off, see IsUpdateNecessary) leaves NextRun as it is.
            // Example: NextRun 10:00, Interval 15, now 10:40 gives 10:45.
            while (Interval > 0 && nextRun.CompareTo(DateTime.Now) == -1)
            {
                nextRun = nextRun.AddMinutes(Interval);
            }
            NextRun = nextRun;
        }

        internal bool IsUpdateNecessary()
        {
            // An empty Interval reads as int.MinValue and an empty NextRun as DateTime.MinValue,
            // so an entry with no interval never reports that an update is due.
            return (Interval > 0 && NextRun < DateTime.Now);
        }

        /// <summary>
        /// Returns true when the item is unlocked or when a lock has lasted past NextRun plus
        /// DelayUntilUnlock minutes. Example: locked, NextRun 10:00, Interval 15, DelayUntilUnlock
        /// 60 returns true only after 11:00.
        /// </summary>
        internal bool IsItemLockDelayedOrListIsUnlocked()
        {
            if (!Locked) return true;//Do not need to check delayed lock, if list is not locked...

            //Checks for additional variables...
            if (NextRun == DateTime.MinValue || Interval == int.MinValue) return false;
            // The delay must be longer than the interval, so a delay of 15 with an interval of 15
            // never releases the lock here.
            if (DelayUntilUnlock <= 0 || DelayUntilUnlock <= Interval) return false;

            try
            {
                // AddMinutes throws if the sum passes DateTime.MaxValue.
                DateTime maxNextRun = NextRun.AddMinutes(DelayUntilUnlock);
                bool maxTimeIsReached = (maxNextRun < DateTime.Now);
                if (maxTimeIsReached)
                {
                    string listName = LinkToList != null ? LinkToList.Description : ListId;
                    Logger.LogMessage(LogCategory.ConfigList, String.Format("Detected delayed unlock in ListItem <{0}>.", listName));
                }
                return maxTimeIsReached;
            }
            catch (Exception)
            {
                // Any exception in the block above counts as an expired lock, so the caller goes
                // on as if the item were unlocked.
                return true;
            }
        }

        #endregion
    }

    #endregion
}
