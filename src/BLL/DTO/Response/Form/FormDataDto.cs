namespace Dashboard.Backend.BLL.DTO.Response.Form
{
    /// <summary>One row of the submissions table.</summary>
    public class FormDataDto
    {
        public List<FormDataItem> Data { get; set; } = new();
    }
}
