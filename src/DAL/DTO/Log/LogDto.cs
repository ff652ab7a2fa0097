/*
 * Carries one log entry: who acted, on which table and record, the action, its outcome and type,
 * the source IP, attached data and the entry's parent and date.
 */
namespace Dashboard.Backend.DAL.DTO.Log
{
    public class LogDto
    {
        public int Id { get; set; }
        public string? UserId { get; set; }
        public string TableName { get; set; }
        public string Action { get; set; }
        public int? RecordId { get; set; }
        public bool IsSuccess { get; set; }
        public int Type { get; set; }
        public string? Ip { get; set; }
        public string? Data { get; set; }
        public string? DataAssosiated { get; set; }
        public int? ParentId { get; set; }
        public DateTime Date { get; set; }
    }
}
