namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    /// <summary>type 1 approves (publishes) the package, 0 rejects it, -1 withdraws it.</summary>
    public class ApproveInput
    {
        public int id { get; set; }
        public int type { get; set; }
    }
}
