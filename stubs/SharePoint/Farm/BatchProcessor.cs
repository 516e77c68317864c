// Stand-in for SharePoint's batch processing (SPWeb.ProcessBatchData).
using System;

namespace Microsoft.SharePoint
{
    internal static class BatchProcessor
    {
        internal static string Process(SPWeb web, string batchXml)
        {
            throw new NotImplementedException("SPWeb.ProcessBatchData is not part of the SharePoint stand-in yet.");
        }
    }
}
