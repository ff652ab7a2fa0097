namespace Dashboard.Backend.BLL.DTO.Response
{
    /// <summary>What every action answers; success stays false unless a manager sets it.</summary>
    public class GenericResponse<T>
    {
        public bool success { get; set; }
        public string? message { get; set; }
        public T data { get; set; }
        public int totalCount { get; set; }
    }
}
