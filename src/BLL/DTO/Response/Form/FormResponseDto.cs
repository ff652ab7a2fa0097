namespace Dashboard.Backend.BLL.DTO.Response.Form
{
    /// <summary>Form submissions as a table: Fields are the column names, Datas the rows.</summary>
    public class FormResponseDto<T>
    {
        public List<T> Datas { get; set; }
        public List<string> Fields { get; set; } = new();
        public int TotalCount { get; set; }
        public int Page { get; set; }
        public bool Status { get; set; }
        public string? Message { get; set; }
        /// <summary>File cells that hold a file, and rows that do not.</summary>
        public int ContainsFileCount { get; set; }
        public int NotContainsFileCount { get; set; }
        public List<string> ContainsFileDatas { get; set; } = new();
    }
}
