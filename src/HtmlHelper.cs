/*
 * Downloads a page and parses it into an HtmlAgilityPack document, and offers extension methods
 * that search a node tree breadth-first. On failure the download returns the HTTP result code, or
 * Error if parsing throws, so a document comes back only with Success. Each search helper builds a
 * match predicate and passes it, with a callback, to one private queue-based walk. The callback's
 * return value decides whether the walk stops after a match.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using AppSettingsData;
using HtmlAgilityPack;

namespace Music
{
    public static class HtmlHelper
    {
        public static async Task<OperationResult<HtmlDocument>> DownloadHtmlDocument(string url, DateTimeOffset? ifModifiedSince = null)
        {
            HtmlDocument doc = null;
            var operationResult = await HttpHelper.HttpGet((HttpWebRequest)HttpWebRequest.Create(url), ifModifiedSince).ConfigureAwait(false);
            ResultCode code = ResultCode.Error;
            if (operationResult.Code != ResultCode.Success)
            {
                code = operationResult.Code;
            }
            else
            {
                doc = CreateHtmlDocumentNoThrow(operationResult.Result);
                if (doc != null)
                {
                    code = ResultCode.Success;
                }
            }

            return new OperationResult<HtmlDocument>(code, doc);
        }

        /// <summary>
        /// Any exception from LoadHtml is logged and turned into null, which DownloadHtmlDocument
        /// maps to Error.
        /// </summary>
        static HtmlDocument CreateHtmlDocumentNoThrow(string str)
        {
            try
            {
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(str);
                return doc;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }

            return null;
        }

        public static void TraverseToFindNodeNameWithAttributes(this HtmlNode root,
            string nodeToFind, string attributeName, string attributeValue, Action<HtmlNode> onFound, bool stopWhenFound = false)
        {
            // The attribute value is trimmed, then it and the node name are compared ignoring
            // case. A missing attribute reads as an empty string.
            TraverseToFind(
                root,
                (node) => node.GetAttributeValue(attributeName, String.Empty).Trim().EqualsIgnoreCase(attributeValue) && node.Name.EqualsIgnoreCase(nodeToFind),
                (node) =>
                {
                    onFound.Invoke(node);
                    // When stopWhenFound is true, returning it ends the whole walk after the first
                    // match.
                    return stopWhenFound;
                });
        }

        public static void TraverseToFindAttributes(this HtmlNode root,
            string attributeName, string attributeValue, Action<HtmlNode> onFound, bool stopWhenFound = false)
        {
            TraverseToFind(
                root,
                (node) => node.GetAttributeValue(attributeName, String.Empty).Trim().EqualsIgnoreCase(attributeValue),
                (node) =>
                {
                    onFound.Invoke(node);
                    return stopWhenFound;
                });
        }

        public static void TraverseToFindNodeName(this HtmlNode root, string nameToFind, Action<HtmlNode> onFound, bool stopWhenFound = false)
        {
            TraverseToFind(root, (node) => node.Name.EqualsIgnoreCase(nameToFind), (node) =>
            {
                onFound.Invoke(node);
                return stopWhenFound;
            });
        }

        /// <summary>
        /// In this overload the caller's callback decides for each match whether to stop, by
        /// returning true.
        /// </summary>
        public static void TraverseToFindNodeName(this HtmlNode root, string nameToFind, Func<HtmlNode, bool> onFound)
        {
            TraverseToFind(root, (node) => node.Name.EqualsIgnoreCase(nameToFind), onFound);
        }

        /// <summary>
        /// The root is checked first, then the nodes level by level in document order. Children of
        /// a matching node are still queued, so nested matches are reported too unless the walk
        /// stops.
        /// </summary>
        static void TraverseToFind(this HtmlNode root, Func<HtmlNode, bool> predicate, Func<HtmlNode, bool> onFound)
        {
            var queue = new Queue<HtmlNode>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                if (predicate.Invoke(node))
                {
                    if (onFound.Invoke(node))
                    {
                        return;
                    }
                }

                foreach (var child in node.ChildNodes)
                {
                    queue.Enqueue(child);
                }
            }
        }
    }
}
