namespace Dashboard.Backend.BLL.DTO.Response.Page
{
    /// <summary>A page offered in a multi-page picker (MultiPages answers "id|title" strings instead).</summary>
    public class MultiModelDto
    {
    }
}
