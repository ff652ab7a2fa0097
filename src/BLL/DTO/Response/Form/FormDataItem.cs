/*
 * One named cell of a submission row, with a nullable value.
 */
namespace Dashboard.Backend.BLL.DTO.Response.Form
{
    public class FormDataItem
    {
        public string name { get; set; }
        public string? value { get; set; }
    }
}
