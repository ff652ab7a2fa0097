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
    }
}
