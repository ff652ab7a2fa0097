using Newtonsoft.Json;

namespace Dashboard.Backend.DAL.DTO
{
    /// <summary>The settings of one placed component (PCOM_Properties JSON).</summary>
    public class PcomPropertiesModel
    {
        public PcomPropertiesModel()
        {
        }

        public PcomPropertiesModel(string json)
        {
            headingLevel = JsonConvert.DeserializeObject<PcomPropertiesModel>(json)?.headingLevel;
        }

        public string? headingLevel { get; set; }
    }
}
