/*
 * One named field of a version, with its value kept as nullable text.
 */
namespace Dashboard.Backend.BLL.DTO.Response.Version
{
    public class VersionDetailField
    {
        public string Name { get; set; }
        public string? Value { get; set; }
    }
}
