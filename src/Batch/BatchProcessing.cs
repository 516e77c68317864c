/*
 * Queues batch XML strings for one web and sends them through SPWeb.ProcessBatchData in the order
 * they were added. Each response is appended to one string, which Execute wraps with
 * BATCH_SURROUNDING before returning it.
 */
using Microsoft.SharePoint;
using System.Collections.Generic;

namespace Syrilix.SharePoint.UI.Administration.Lists.Batch
{
    internal class BatchProcessing
    {
        private SPWeb _web;
        private List<string> _batchXml;
        private string _batchResult = string.Empty;

        public BatchProcessing(SPWeb web)
        {
            _web = web;
            _batchXml = new List<string>();
        }

        public void AddBatchXml(string batchXml)
        {
            _batchXml.Add(batchXml);
        }

        public string Execute()
        {
            // Queued batches stay in the queue after sending, so a second Execute sends them again
            // and appends to the same result text.
            _web.AllowUnsafeUpdates = true;
            foreach (string singleBatchXml in _batchXml)
            {
                ExecuteSingle(singleBatchXml);
            }

            return string.Format(Constants.BATCH_SURROUNDING, _batchResult);
        }

        private void ExecuteSingle(string batchXml)
        {
            AppendResult(_web.ProcessBatchData(batchXml));
        }

        private void AppendResult(string batchResult)
        {
            _batchResult += batchResult;
        }
    }
}
