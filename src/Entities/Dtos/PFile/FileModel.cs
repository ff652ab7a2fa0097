using System.Globalization;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using File = Dashboard.Backend.DAL.Entity.File;

namespace Entities.Dtos.PFile
{
    /// <summary>A file record with its folder chain (top folder first), as it travels to the next server.</summary>
    public class FileModel
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        public FileModel()
        {
        }

        /// <summary>Without a chain, the file's folders are read from this server's database.</summary>
        public FileModel(File file, List<FileType>? chain)
        {
            id = file.FL_ID;
            name = file.FL_Name;
            slug = file.FL_Slug;
            link = file.FL_Link;
            date = file.FL_Date.ToString(DateFormat, CultureInfo.InvariantCulture);
            status = file.FL_Status;
            typeId = file.FL_TypeID;
            order = file.FL_Order;
            typeChain = (chain ?? Chain(file.FL_TypeID)).Select(t => new FileTypeModel(t)).ToList();
        }

        private static List<FileType> Chain(int folderId)
        {
            using var context = new DashboardContext();
            var chain = new List<FileType>();
            for (var folder = context.FileTypes.Find(folderId); folder != null && chain.All(f => f.FLT_ID != folder.FLT_ID);
                 folder = folder.FLT_ParentID.HasValue ? context.FileTypes.Find(folder.FLT_ParentID.Value) : null)
            {
                chain.Insert(0, folder);
            }
            return chain;
        }

        public int id { get; set; }
        public string? name { get; set; }
        public string? slug { get; set; }
        public string? link { get; set; }
        public string? date { get; set; }
        public int status { get; set; }
        public int typeId { get; set; }
        public int? order { get; set; }
        public bool isPublishPackage { get; set; }
        public List<FileTypeModel> typeChain { get; set; } = new();

        public static DateTime? ParsePackageDate(string? date) =>
            DateTime.TryParseExact(date, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) ? parsed : null;

        public static SqlScript DeleteScriptFromFL_FILE(int id) => SqlScript.From($"DELETE FROM [dbo].[FL_FILE] WHERE [FL_ID] = {id};");

        /// <summary>The insert of the record with its id, after fetching the file itself from the sending server if this one lacks it.</summary>
        public static SqlScript InsertScriptFromFileModel(FileModel m, BaseConfig baseConfig, ProxyConfig proxyConfig, RemoteServerSettings servers)
        {
            if (m.status > 0 && !string.IsNullOrEmpty(m.link))
            {
                FileDownloader.FileDownloadForPublishAsync(m.link, baseConfig, proxyConfig, servers).Wait();
            }
            return m.status > 0
                ? SqlScript.From($"INSERT INTO [dbo].[FL_FILE] ([FL_ID],[FL_Name],[FL_Slug],[FL_Link],[FL_Date],[FL_Status],[FL_TypeID],[FL_Order]) VALUES ({m.id},{m.name},{m.slug},{m.link},{ParsePackageDate(m.date) ?? DateTime.Now},{m.status},{m.typeId},{m.order});")
                : new SqlScript();
        }
    }
}
