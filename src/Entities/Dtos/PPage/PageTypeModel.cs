using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.DAL.Entity;

namespace Entities.Dtos.PPage
{
    /// <summary>The page type of a published page, created on the next server when it lacks it.</summary>
    public class PageTypeModel
    {
        public PageTypeModel()
        {
        }

        public PageTypeModel(PageType type)
        {
            id = type.PGT_ID;
            name = type.PGT_Name;
            slug = type.PGT_Slug;
            cssClass = type.PGT_CssClass;
            components = type.PGT_Components;
            status = type.PGT_Status;
            hasSubPage = type.PGT_HasSubPage;
        }

        public int id { get; set; }
        public string name { get; set; }
        public string? slug { get; set; }
        public string? cssClass { get; set; }
        public string? components { get; set; }
        public int status { get; set; }
        public bool hasSubPage { get; set; }

        public static SqlScript AddPageTypeQuery(PageTypeModel m)
        {
            return m == null
                ? new SqlScript()
                : SqlScript.From($"INSERT INTO [dbo].[PGT_PAGE_TYPE] ([PGT_ID],[PGT_Name],[PGT_Slug],[PGT_CssClass],[PGT_Components],[PGT_Status],[PGT_HasSubPage]) VALUES ({m.id},{m.name},{m.slug},{m.cssClass},{m.components},{m.status},{m.hasSubPage});");
        }
    }
}
