/*
 * Loads the combined batch response XML and sorts each Result element by its Code and its ID
 * prefix into added, deleted, updated and error totals. The totals are then formatted with a
 * resource template for the given language. It throws when no result succeeded and at least one
 * failed.
 */
using System;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;
using System.Xml;

namespace Syrilix.SharePoint.UI.Administration.Lists.Batch
{
    internal class BatchResultParser
    {
        private String _errorMessage;
        private int _resultUpdated;
        private int _resultAdded;
        private int _resultDeleted;
        private int _resultErrors;

        private readonly XmlDocument _resultXml = new XmlDocument();

        public BatchResultParser(string resultXml)
        {
            // LoadXml throws on input that is not well-formed XML, so a bad response fails here in
            // the constructor.
            _resultXml.LoadXml(resultXml);
        }

        public string GetBatchResultInformations(uint language)
        {
            GetResultCount();

            // With 0 added, 0 deleted, 0 updated and 2 errors, this throws with the first captured
            // error text. With 1 added and 2 errors, it returns the formatted text instead.
            if (_resultAdded == 0 && _resultDeleted == 0 && _resultUpdated == 0 && _resultErrors > 0)
                throw new BatchExecutionFailedException(_errorMessage);

            // The errors template is chosen only when an error text was captured, so failed
            // results without an error child still use the plain template.
            String resultTemplate = string.IsNullOrEmpty(_errorMessage) ? Helpers.GetResource(Constants.RESOURCE_UPDATE_RESULT, language) :
                                                                          Helpers.GetResource(Constants.RESOURCE_UPDATE_RESULT_ERRORS, language);

            // Format arguments are passed in the order added, deleted, updated, errors, message,
            // which is the order the templates' placeholders follow.
            return string.Format(resultTemplate, new object[] { _resultAdded, _resultDeleted, _resultUpdated, _resultErrors, _errorMessage });
        }

        private void GetResultCount()
        {
            if (_resultXml == null)
                return;

            var resultNodes = _resultXml.SelectNodes("//Result");
            if (resultNodes == null)
                return;

            foreach (XmlNode resultLine in resultNodes)
            {
                // Any Code other than "0" counts as an error. Only the first error text, taken
                // from a last child named METHOD_ERROR_TAG, is kept.
                if (resultLine.Attributes["Code"].Value != "0")
                {
                    if (string.IsNullOrEmpty(_errorMessage) && _resultXml.InnerXml.Contains(Constants.METHOD_ERROR_TAG)
                        && resultLine.LastChild != null && resultLine.LastChild.Name == Constants.METHOD_ERROR_TAG)
                    {
                        _errorMessage = resultLine.LastChild.InnerText;
                    }

                    _resultErrors++;
                    continue;
                }

                // Successful results are classified by the prefix of their ID. A result whose ID
                // matches no prefix is not counted anywhere.
                if (resultLine.Attributes["ID"].Value.StartsWith(Constants.METHOD_DELETE_TAG))
                {
                    _resultDeleted++;
                    continue;
                }

                if (resultLine.Attributes["ID"].Value.StartsWith(Constants.METHOD_NEW_SETVAR_TAG))
                {
                    _resultAdded++;
                    continue;
                }

                if (resultLine.Attributes["ID"].Value.StartsWith(Constants.METHOD_UPDATE_TAG))
                {
                    _resultUpdated++;
                    continue;
                }
            }
        }
    }
}
