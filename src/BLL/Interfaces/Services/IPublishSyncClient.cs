using Dashboard.Backend.BLL.DTO.Request.Publish;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    /// <summary>Calls to the next server during publishing.</summary>
    public interface IPublishSyncClient
    {
        /// <summary>
        /// When BaseConfig:FilePublishMode is "Upload", sends the files of the links to the target
        /// (all of them, or only those it lacks unless clearTargetBeforeUpload); otherwise the
        /// target downloads them itself and nothing is sent.
        /// </summary>
        UploadFilesResult UploadFilesIfEnabled(string targetBaseUrl, IEnumerable<string> links, bool clearTargetBeforeUpload, string username);

        /// <summary>
        /// Posts the body as JSON and returns the answer's text. A JWT in userToken is sent as it
        /// is; otherwise the client first signs in at prevCMSServer (or the url's own server) with
        /// username and password, or with the NextCms credentials when they are not both given.
        /// </summary>
        string Post(string url, object body, string userToken, string username, string password, string prevCMSServer);
    }
}
