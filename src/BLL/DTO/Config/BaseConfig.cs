namespace Dashboard.Backend.BLL.DTO.Config
{
    /// <summary>The section "BaseConfig" of the settings.</summary>
    public class BaseConfig
    {
        /// <summary>Comma list of the folders the "uploads/..." links are stored under.</summary>
        public string UploadPath { get; set; }
        /// <summary>The server this one receives publications from; files missing here are downloaded from it.</summary>
        public string? PrevCMSUrl { get; set; }
        /// <summary>"Upload": publishing pushes the files to the next server; otherwise the next server downloads them.</summary>
        public string? FilePublishMode { get; set; }
    }
}
