/*
 * Carries a component type's id, display name and slug.
 */
namespace Dashboard.Backend.DAL.DTO
{
    public class ComponentTypeDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Slug { get; set; }
    }
}
