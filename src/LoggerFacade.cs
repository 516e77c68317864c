/*
 * Fixed-category shortcuts into Logger: messages are logged under Settings and errors under
 * UnknownError, so callers need not pick a LogCategory.
 */
using System;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;

namespace Syrilix.SharePoint.UI.Administration.Lists
{
    public static class LoggerFacade
    {
        public static void LogMessage(String message)
        {
            Logger.LogMessage(LogCategory.Settings, message);
        }

        public static void LogError(String message, Exception ex)
        {
            Logger.LogError(LogCategory.UnknownError, message, ex);
        }

        public static void LogError(Exception ex)
        {
            Logger.LogError(LogCategory.UnknownError, ex);
        }
    }
}
