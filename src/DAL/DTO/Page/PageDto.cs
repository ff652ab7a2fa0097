/*
 * Carries a page in the dashboard's shape: the PAG_ columns of the Page entity under plain names,
 * with dates held as text and the other-language versions as a typed list rather than the
 * PAG_Language JSON string.
 */
namespace Dashboard.Backend.DAL.DTO.Page
{
    /// <summary>A page as the dashboard reads and writes it; dates are "dd.MM.yyyy".</summary>
    public class PageDto
    {
        public int Id { get; set; }
        public string? Ids { get; set; }
        public string? Title { get; set; }
        public string? Slug { get; set; }
        public int? ParentId { get; set; }
        public int? SitemapParentId { get; set; }
        public int? TypeId { get; set; }
        public string? TypeName { get; set; }
        /// <summary>
        /// These two dates are strings rather than DateTime, so the format in the class summary is
        /// the only rule they follow, and null leaves a date unset.
        /// </summary>
        public string? OnlineDate { get; set; }
        public string? OfflineDate { get; set; }
        public int Status { get; set; }
        public int PublishStatus { get; set; }
        public int? Order { get; set; }
        public string? Lang { get; set; }
        public string? Description { get; set; }
        public string? MetaTag { get; set; }
        public string? MetaTitle { get; set; }
        public string? ExtraMetaTag { get; set; }
        public string? CssClass { get; set; }
        public string? RedirectUrl { get; set; }
        public int? RedirectStatusCode { get; set; }
        public bool? ShowInSearch { get; set; }
        public bool? ShowInSitemap { get; set; }
        public bool? MetaIndex { get; set; }
        public bool? MetaFollow { get; set; }
        public List<Language>? Languages { get; set; }
        public Language? Language { get; set; }
        public string? Preview { get; set; }
    }
}
