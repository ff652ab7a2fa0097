using Dashboard.Backend.DAL.Entity;

namespace Entities.Dtos.PPage
{
    /// <summary>A page as it travels between servers and into version snapshots.</summary>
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
