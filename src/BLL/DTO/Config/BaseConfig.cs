namespace Dashboard.Backend.BLL.DTO.Config
{
    /// <summary>The section "BaseConfig" of the settings.</summary>
    public class BaseConfig
    {
        /// <summary>Comma list of the folders the "uploads/..." links are stored under.</summary>
        public string UploadPath { get; set; }
        /// <summary>The server this one receives publications from; files missing here are downloaded from it.</summary>
        public string? PrevCMSUrl { get; set; }
        /// <summary>"toslatest": packages pulled from PrevCMSUrl are stored here too.</summary>
        public string? CMSType { get; set; }
        /// <summary>The public site of PrevCMSUrl, and of this server: language links of received pages move from one to the other.</summary>
        public string? PrevUI { get; set; }
        public string? UiDomain { get; set; }
        /// <summary>"true": what this server receives in an approved package goes on to SiblingServers (comma list).</summary>
        public string? SiblingSyncEnabled { get; set; }
        public string? SiblingServers { get; set; }
        /// <summary>The folder of the mail templates, and the dashboard address the mails link to.</summary>
        public string? MailTempPath { get; set; }
        public string? BaseUrl { get; set; }
        /// <summary>
        /// The server the AI endpoints publish to; they sign in there with the API key
        /// NextServerApiKey (/auth/mcp-login), or, for approve-all, as UploadPathUsername with
        /// UploadPathPassword (/auth/sync-login).
        /// </summary>
        public string? NextServer { get; set; }
        public string? NextServerApiKey { get; set; }
        public string? UploadPathUsername { get; set; }
        public string? UploadPathPassword { get; set; }
        /// <summary>"Upload": publishing pushes the files to the next server; otherwise the next server downloads them.</summary>
        public string? FilePublishMode { get; set; }
    }
}
