using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.DAL.Entity;

namespace Entities.Dtos.PSetting
{
    /// <summary>A setting as it travels to the next server; status 0 takes it off there.</summary>
    public class SettingModel
    {
        public SettingModel()
        {
        }

        public SettingModel(Setting setting)
        {
            id = setting.SET_ID;
            name = setting.SET_Name;
            value = setting.SET_Value;
            type = setting.SET_Type;
            parentId = setting.SET_ParentID;
        }

        public int id { get; set; }
        public string? name { get; set; }
        public string? value { get; set; }
        public int type { get; set; }
        public int parentId { get; set; }
        public int status { get; set; } = 1;

        public static SqlScript DeleteScriptFromSET_SETTING(int id) => SqlScript.From($"DELETE FROM [dbo].[SET_SETTING] WHERE [SET_ID] = {id};");

        /// <summary>The insert with its id; a setting the receiver already had keeps its parent there (oldParentId).</summary>
        public static SqlScript InsertScriptFromSettingModel(SettingModel m, BaseConfig baseConfig, int oldParentId)
        {
            return m.status > 0
                ? SqlScript.From($"INSERT INTO [dbo].[SET_SETTING] ([SET_ID],[SET_Name],[SET_Value],[SET_Type],[SET_ParentID]) VALUES ({m.id},{m.name},{m.value},{m.type},{(oldParentId != 0 ? oldParentId : m.parentId)});")
                : new SqlScript();
        }
    }
}
