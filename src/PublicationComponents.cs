/*
 * Plain data classes with public get/set properties and no behaviour. They carry per-file upload
 * results, folder and URL requests, item ordering requests, a bulk publish request with its
 * per-item data and result counts, and a login reply holding a token.
 */
using System.Collections.Generic;

namespace Dashboard.Backend.Controllers
{
    /// <summary>
    /// Response for multi-file upload (one result per file).
    /// </summary>
    public class MultipleFileUploadResponse
    {
        /// <summary>
        /// Starts as an empty list, so a new response with no results reports zero items rather
        /// than null; it stays non-null unless a caller assigns null.
        /// </summary>
        public List<MultipleFileUploadItemResult> items { get; set; } = new List<MultipleFileUploadItemResult>();
    }

   
    /// <summary>
    /// The result for one file of a multi-file upload, or for one added or edited item.
    /// </summary>
    public class MultipleFileUploadItemResult
    {
        public string fileName { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
        public int id { get; set; }
        public string value { get; set; }
        public string valueAltTag { get; set; }
    }

    public class FolderInfo
    {
        public int id { get; set; }
        public string name { get; set; }
        public string path { get; set; }
    }

    public class SetFolderRequest
    {
        public int pcomId { get; set; }
        public int folderId { get; set; }
    }

    public class AddUrlRequest
    {
        public int pcomId { get; set; }
        public string url { get; set; }
        public string displayName { get; set; }
        /// <summary>
        /// The date is kept as a raw string; nothing here parses or checks its format.
        /// </summary>
        public string date { get; set; }
    }

    public class ReorderRequest
    {
        public int itemId { get; set; }
        /// <summary>
        /// Direction is an unconstrained string; this class enforces no allowed values.
        /// </summary>
        public string direction { get; set; }
    }

    public class SetOrderRequest
    {
        public int itemId { get; set; }
        public int order { get; set; }
    }

    public class PublishAllRequest
    {
        public int ParentPcomId { get; set; }
        /// <summary>
        /// Initialised empty like the upload list, so items can be added straight after
        /// construction.
        /// </summary>
        public List<PublishAllItem> Items { get; set; } = new List<PublishAllItem>();
    }

    public class PublishAllItem
    {
        public int PcomId { get; set; }
        public int ComponentId { get; set; }
        public string Value { get; set; }
        public string Name { get; set; }
        public string ValueTag { get; set; }
        public string ValueDate { get; set; }
        public int Order { get; set; }
        public int ContainerId { get; set; }
        public int PageId { get; set; }
        public string CreateDate { get; set; }
    }

    public class PublishAllResult
    {
        /// <summary>
        /// Each counter defaults to zero, so any category that is never set reads as none.
        /// </summary>
        public int added { get; set; }
        public int removed { get; set; }
        public int updated { get; set; }
        public int noChange { get; set; }
    }

    public class PublishLoginResponse
    {
        public bool Status { get; set; }
        /// <summary>
        /// Data defaults to null when never set, so Token is reachable only through a non-null
        /// Data.
        /// </summary>
        public PublishLoginData Data { get; set; }
    }

    public class PublishLoginData
    {
        public string Token { get; set; }
    }
}
