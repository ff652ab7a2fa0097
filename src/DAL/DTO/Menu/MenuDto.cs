/*
 * Holds one menu item with plain names for the MNU_ columns of the Menu entity, one property per
 * column; ParentId, when set, holds another menu's Id.
 */
namespace Dashboard.Backend.DAL.DTO.Menu
{
    public class MenuDto
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public string? Url { get; set; }
        public int Order { get; set; }
        public int? ParentId { get; set; }
        public int Status { get; set; }
        public string? Slug { get; set; }
        public string? Icon { get; set; }
        public string? Target { get; set; }
        public string? MenuClass { get; set; }
        public string? Description { get; set; }
        public string? Rel { get; set; }
        public string? Image { get; set; }
    }
}
