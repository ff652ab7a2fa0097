/*
 * Maps SET_SETTING; SET_ParentID is a plain int here, nullable only in SettingDto, so a row cannot
 * store null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    [Table("SET_SETTING")]
    public class Setting
    {
        [Key]
        public int SET_ID { get; set; }
        public string SET_Name { get; set; }
        public string? SET_Value { get; set; }
        public int SET_Type { get; set; }
        public int SET_ParentID { get; set; }
    }
}
