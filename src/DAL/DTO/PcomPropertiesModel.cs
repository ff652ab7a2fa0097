using Newtonsoft.Json;

namespace Dashboard.Backend.DAL.DTO
{
    /// <summary>The settings of one placed component (PCOM_Properties JSON).</summary>
    public class PcomPropertiesModel
    {
        public PcomPropertiesModel()
        {
        }

        /// <summary>Reads the JSON; a null or empty one gives empty settings.</summary>
        public PcomPropertiesModel(string? json)
        {
            var model = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<PcomPropertiesModel>(json);
            headingLevel = model?.headingLevel;
            folderId = model?.folderId;
        }

        public string? headingLevel { get; set; }
        /// <summary>The folder a multiple-file group uploads into.</summary>
        public int? folderId { get; set; }
    }
}
