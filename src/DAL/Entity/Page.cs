/*
 * Maps PAG_PAGE. Pages nest through PAG_ParentID, PAG_SitemapParentID is a second parent id, and
 * PAG_TypeID names a PageType. The three [NotMapped] members are filled in memory and never
 * stored.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    [Table("PAG_PAGE")]
    public class Page
    {
        [Key]
        public int PAG_ID { get; set; }
        public string PAG_Title { get; set; }
        public string PAG_Slug { get; set; }
        public string? PAG_OldSlug { get; set; }
        public string? PAG_Lang { get; set; }
        /// <summary>1: open, 0: closed, -1: deleted (recoverable).</summary>
        public int PAG_Status { get; set; }
        /// <summary>0: draft on this server, 1: published.</summary>
        public int PAG_PublishStatus { get; set; }
        public int? PAG_Order { get; set; }
        /// <summary>
        /// These parent and type ids are plain numbers without ForeignKey or navigation, so EF
        /// enforces no relationship for them.
        /// </summary>
        public int? PAG_ParentID { get; set; }
        public int? PAG_SitemapParentID { get; set; }
        public int? PAG_TypeID { get; set; }
        public int? PAG_Version { get; set; }
        public int? PAG_RedirectStatusCode { get; set; }
        public int? PAG_CreatorID { get; set; }
        /// <summary>
        /// Not nullable, so a page added without a create date stores DateTime's default, the first
        /// day of year 1.
        /// </summary>
        public DateTime PAG_CreateDate { get; set; }
        public DateTime? PAG_ModifyDate { get; set; }
        public DateTime? PAG_OnlineDate { get; set; }
        public DateTime? PAG_OfflineDate { get; set; }
        public string? PAG_Metadescription { get; set; }
        public string? PAG_Metatag { get; set; }
        public string? PAG_Metatitle { get; set; }
        public string? PAG_ExtraMetaTag { get; set; }
        public string? PAG_CssClass { get; set; }
        /// <summary>JSON list of the page's other-language versions.</summary>
        public string? PAG_Language { get; set; }
        public string? PAG_RedirectUrl { get; set; }
        public string? PAG_Link { get; set; }
        public bool? PAG_ShowInSearch { get; set; }
        public bool? PAG_ShowInSitemap { get; set; }
        public bool? PAG_MetaIndex { get; set; }
        public bool? PAG_MetaFollow { get; set; }

        /// <summary>The full slug path, filled where the services compute it.</summary>
        [NotMapped]
        public string? Preview { get; set; }
        /// <summary>
        /// Not mapped, so a loaded page has null here until a caller copies the PageType's name in.
        /// </summary>
        [NotMapped]
        public string? PAG_TypeName { get; set; }
        /// <summary>The child pages, filled by IPageService.GetById.</summary>
        [NotMapped]
        public List<Page> PageSubList { get; set; }
    }
}
