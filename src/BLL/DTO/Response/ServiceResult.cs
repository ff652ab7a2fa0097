namespace Dashboard.Backend.BLL.DTO.Response
{
    /// <summary>What the services return to the managers and controllers.</summary>
    public class ServiceResult<T>
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public T Data { get; set; }
    }
}
