using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.DTO.Page;
using Dashboard.Backend.DAL.Entity;
using Newtonsoft.Json;

namespace Entities.Dtos.PPage
{
    /// <summary>A page, with its page type and language versions, as it travels between servers and into version snapshots.</summary>
    public class PageModel
    {
        public PageModel()
        {
        }

        public PageModel(Page page)
        {
            id = page.PAG_ID;
            parentId = page.PAG_ParentID;
            sitemapParentId = page.PAG_SitemapParentID;
            typeId = page.PAG_TypeID;
            title = page.PAG_Title;
            slug = page.PAG_Slug;
            oldSlug = page.PAG_OldSlug;
            lang = page.PAG_Lang;
            status = page.PAG_Status;
            publishStatus = page.PAG_PublishStatus;
            order = page.PAG_Order;
            version = page.PAG_Version;
            creatorId = page.PAG_CreatorID;
            createDate = page.PAG_CreateDate;
            modifyDate = page.PAG_ModifyDate;
            onlineDate = page.PAG_OnlineDate;
            offlineDate = page.PAG_OfflineDate;
            metaDescription = page.PAG_Metadescription;
            metaTag = page.PAG_Metatag;
            metaTitle = page.PAG_Metatitle;
            extraMetaTag = page.PAG_ExtraMetaTag;
            cssClass = page.PAG_CssClass;
            language = page.PAG_Language;
            redirectUrl = page.PAG_RedirectUrl;
            redirectStatusCode = page.PAG_RedirectStatusCode;
            link = page.PAG_Link;
            showInSearch = page.PAG_ShowInSearch;
            showInSitemap = page.PAG_ShowInSitemap;
            metaIndex = page.PAG_MetaIndex;
            metaFollow = page.PAG_MetaFollow;
            languages = string.IsNullOrEmpty(language) ? new List<Language>() : JsonConvert.DeserializeObject<List<Language>>(language);
            using var context = new DashboardContext();
            var type = context.PageTypes.FirstOrDefault(t => t.PGT_ID == page.PAG_TypeID);
            typeModel = type == null ? null : new PageTypeModel(type);
        }

        public int id { get; set; }
        public int? parentId { get; set; }
        public int? sitemapParentId { get; set; }
        public int? typeId { get; set; }
        public string title { get; set; }
        public string slug { get; set; }
        public string? oldSlug { get; set; }
        public string? lang { get; set; }
        public int status { get; set; }
        public int publishStatus { get; set; }
        public int? order { get; set; }
        public int? version { get; set; }
        public int? creatorId { get; set; }
        public DateTime createDate { get; set; }
        public DateTime? modifyDate { get; set; }
        public DateTime? onlineDate { get; set; }
        public DateTime? offlineDate { get; set; }
        public string? metaDescription { get; set; }
        public string? metaTag { get; set; }
        public string? metaTitle { get; set; }
        public string? extraMetaTag { get; set; }
        public string? cssClass { get; set; }
        public string? language { get; set; }
        public string? redirectUrl { get; set; }
        public int? redirectStatusCode { get; set; }
        public string? link { get; set; }
        public bool? showInSearch { get; set; }
        public bool? showInSitemap { get; set; }
        public bool? metaIndex { get; set; }
        public bool? metaFollow { get; set; }
        public List<Language> languages { get; set; }
        public PageTypeModel? typeModel { get; set; }
        /// <summary>Set when the page comes in an approved package, which the receiver hands on to its siblings.</summary>
        public bool isPublishPackage { get; set; }

        public static SqlScript AddPageQuery(PageModel m)
        {
            return SqlScript.From($"INSERT INTO [dbo].[PAG_PAGE] ([PAG_ID],[PAG_Title],[PAG_Slug],[PAG_OldSlug],[PAG_Lang],[PAG_Status],[PAG_PublishStatus],[PAG_Order],[PAG_ParentID],[PAG_SitemapParentID],[PAG_TypeID],[PAG_Version],[PAG_RedirectStatusCode],[PAG_CreatorID],[PAG_CreateDate],[PAG_OnlineDate],[PAG_OfflineDate],[PAG_Metadescription],[PAG_Metatag],[PAG_Metatitle],[PAG_ExtraMetaTag],[PAG_CssClass],[PAG_Language],[PAG_RedirectUrl],[PAG_Link],[PAG_ShowInSearch],[PAG_ShowInSitemap],[PAG_MetaIndex],[PAG_MetaFollow]) VALUES ({m.id},{m.title},{m.slug},{m.oldSlug},{m.lang},{m.status},{m.publishStatus},{m.order},{m.parentId},{m.sitemapParentId},{m.typeId},{m.version},{m.redirectStatusCode},{m.creatorId},{m.createDate},{m.onlineDate},{m.offlineDate},{m.metaDescription},{m.metaTag},{m.metaTitle},{m.extraMetaTag},{m.cssClass},{Languages(m)},{m.redirectUrl},{m.link},{m.showInSearch},{m.showInSitemap},{m.metaIndex},{m.metaFollow});");
        }

        public static SqlScript UpdatePageQuery(PageModel m)
        {
            return SqlScript.From($"UPDATE [dbo].[PAG_PAGE] SET [PAG_Title]={m.title},[PAG_Slug]={m.slug},[PAG_OldSlug]={m.oldSlug},[PAG_Lang]={m.lang},[PAG_Status]={m.status},[PAG_PublishStatus]={m.publishStatus},[PAG_Order]={m.order},[PAG_ParentID]={m.parentId},[PAG_SitemapParentID]={m.sitemapParentId},[PAG_TypeID]={m.typeId},[PAG_Version]={m.version},[PAG_RedirectStatusCode]={m.redirectStatusCode},[PAG_OnlineDate]={m.onlineDate},[PAG_OfflineDate]={m.offlineDate},[PAG_Metadescription]={m.metaDescription},[PAG_Metatag]={m.metaTag},[PAG_Metatitle]={m.metaTitle},[PAG_ExtraMetaTag]={m.extraMetaTag},[PAG_CssClass]={m.cssClass},[PAG_Language]={Languages(m)},[PAG_RedirectUrl]={m.redirectUrl},[PAG_Link]={m.link},[PAG_ShowInSearch]={m.showInSearch},[PAG_ShowInSitemap]={m.showInSitemap},[PAG_MetaIndex]={m.metaIndex},[PAG_MetaFollow]={m.metaFollow} WHERE [PAG_ID]={m.id};");
        }

        /// <summary>PAG_Language from the language versions, whose addresses the receiver may have rewritten.</summary>
        private static string? Languages(PageModel m) => m.languages == null ? m.language : JsonConvert.SerializeObject(m.languages);

        /// <summary>The page's own fields over an existing row, leaving its id, place and publish state.</summary>
        public void ApplyTo(Page page)
        {
            page.PAG_Title = title;
            page.PAG_Slug = slug;
            page.PAG_OldSlug = oldSlug;
            page.PAG_Lang = lang;
            page.PAG_Status = status;
            page.PAG_TypeID = typeId;
            page.PAG_SitemapParentID = sitemapParentId;
            page.PAG_OnlineDate = onlineDate;
            page.PAG_OfflineDate = offlineDate;
            page.PAG_Metadescription = metaDescription;
            page.PAG_Metatag = metaTag;
            page.PAG_Metatitle = metaTitle;
            page.PAG_ExtraMetaTag = extraMetaTag;
            page.PAG_CssClass = cssClass;
            page.PAG_Language = language;
            page.PAG_RedirectUrl = redirectUrl;
            page.PAG_RedirectStatusCode = redirectStatusCode;
            page.PAG_Link = link;
            page.PAG_ShowInSearch = showInSearch;
            page.PAG_ShowInSitemap = showInSitemap;
            page.PAG_MetaIndex = metaIndex;
            page.PAG_MetaFollow = metaFollow;
        }
    }
}
