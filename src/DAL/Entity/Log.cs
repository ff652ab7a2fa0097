using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>An audit row: who did what to which record, with the data before and after as JSON.</summary>
    [Table("LOG_LOG")]
    public class Log
    {
        [Key]
        public int LOG_ID { get; set; }
        public string? LOG_UserID { get; set; }
        public string LOG_TableName { get; set; }
        public string LOG_Action { get; set; }
        public int? LOG_RecordID { get; set; }
        public bool LOG_IsSuccess { get; set; }
        public int LOG_Type { get; set; }
        public string? LOG_IP { get; set; }
        public string? LOG_Data { get; set; }
        public string? LOG_DataAssosiated { get; set; }
        /// <summary>The page the row belongs to, when the record is part of one.</summary>
        public int? LOG_ParentID { get; set; }
        public DateTime LOG_Date { get; set; }
    }
}
