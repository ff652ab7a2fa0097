/*
 * Carries a Setting row under plain names; Id and ParentId are nullable here, unlike the entity's.
 */
namespace Dashboard.Backend.DAL.DTO.Setting
{
    public class SettingDto
    {
        public int? Id { get; set; }
        public string? Name { get; set; }
        public string? Value { get; set; }
        public int Type { get; set; }
        public int? ParentId { get; set; }
    }
}
