using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Utilities;
using Dashboard.Backend.DAL.Entity;

namespace Entities.Dtos.PMenu
{
    /// <summary>A menu with its whole subtree, as it travels to the next server.</summary>
    public class MenuModel
    {
        public MenuModel()
        {
        }

        public MenuModel(Menu menu, List<Menu> menus)
        {
            id = menu.MNU_ID;
            parentID = menu.MNU_ParentID;
            title = menu.MNU_Title;
            url = menu.MNU_Url;
            order = menu.MNU_Order;
            status = menu.MNU_Status;
            slug = menu.MNU_Slug;
            icon = menu.MNU_Icon;
            target = menu.MNU_Target;
            menuClass = menu.MNU_Class;
            description = menu.MNU_Description;
            rel = menu.MNU_Rel;
            image = menu.MNU_Image;
            submenus = menus.Where(m => m.MNU_ParentID == menu.MNU_ID).Select(m => new MenuModel(m, menus)).ToList();
        }

        public int id { get; set; }
        public int? parentID { get; set; }
        public string? title { get; set; }
        public string? url { get; set; }
        public int order { get; set; }
        public int status { get; set; }
        public string? slug { get; set; }
        public string? icon { get; set; }
        public string? target { get; set; }
        public string? menuClass { get; set; }
        public string? description { get; set; }
        public string? rel { get; set; }
        public string? image { get; set; }
        public bool isPublishPackage { get; set; }
        public List<MenuModel> submenus { get; set; } = new();

        /// <summary>The insert of this one menu with its id; an uploaded image it lacks is fetched from the sending server.</summary>
        public static SqlScript InsertScriptFromMenuModel(MenuModel m, BaseConfig baseConfig, ProxyConfig proxyConfig, RemoteServerSettings servers)
        {
            if (PublishFileTransfer.IsUploadsLink(m.image))
            {
                FileDownloader.FileDownloadForPublishAsync(m.image, baseConfig, proxyConfig, servers).Wait();
            }
            return SqlScript.From($"INSERT INTO [dbo].[MNU_MENU] ([MNU_ID],[MNU_Title],[MNU_Url],[MNU_Order],[MNU_ParentID],[MNU_Status],[MNU_Slug],[MNU_Icon],[MNU_Target],[MNU_Class],[MNU_Description],[MNU_Rel],[MNU_Image]) VALUES ({m.id},{m.title},{m.url},{m.order},{m.parentID},{m.status},{m.slug},{m.icon},{m.target},{m.menuClass},{m.description},{m.rel},{m.image});");
        }

        public static SqlScript DeleteScriptFromMNU_MENU(int id) => SqlScript.From($"DELETE FROM [dbo].[MNU_MENU] WHERE [MNU_ID] = {id};");
    }
}
