using Dashboard.Backend.DAL.Entity;

namespace Entities.Dtos.PPcom
{
    /// <summary>A page component with its field rows, as it travels between servers and into version snapshots.</summary>
    public class PcomModel
    {
        public PcomModel()
        {
        }

        public PcomModel(PageComponent pcom)
        {
            id = pcom.PCOM_ID;
            pageId = pcom.PCOM_PageID;
            componentId = pcom.PCOM_ComponentID;
            parentId = pcom.PCOM_ParentID;
            mainPcomId = pcom.PCOM_MainPcomID;
            containerId = pcom.PCOM_ContainerID ?? 0;
            name = pcom.PCOM_Name;
            status = pcom.PCOM_Status;
            order = pcom.PCOM_Order;
            createDate = pcom.PCOM_CreateDate;
            value = pcom.PCOM_Value;
            valueTag = pcom.PCOM_ValueTag;
            valueInt = pcom.PCOM_ValueInt;
            valueDate = pcom.PCOM_ValueDate;
            properties = pcom.PCOM_Properties;
            anchorId = pcom.PCOM_AnchorId;
        }

        public int id { get; set; }
        public int pageId { get; set; }
        public int componentId { get; set; }
        public int? parentId { get; set; }
        public int? mainPcomId { get; set; }
        public int containerId { get; set; }
        public string? name { get; set; }
        public int? status { get; set; }
        public int? order { get; set; }
        public DateTime? createDate { get; set; }
        public string? value { get; set; }
        public string? valueTag { get; set; }
        public int? valueInt { get; set; }
        public DateTime? valueDate { get; set; }
        public string? properties { get; set; }
        public string? anchorId { get; set; }
        public List<PcomModel> subPcomModels { get; set; } = new();

        /// <summary>A new row with this component's values, for the given page, container and parent.</summary>
        public PageComponent ToEntity(int newPageId, int newContainerId, int? newParentId, int? newMainPcomId)
        {
            return new PageComponent
            {
                PCOM_PageID = newPageId,
                PCOM_ComponentID = componentId,
                PCOM_ParentID = newParentId,
                PCOM_MainPcomID = newMainPcomId,
                PCOM_ContainerID = newContainerId,
                PCOM_Name = name,
                PCOM_Status = status,
                PCOM_Order = order,
                PCOM_CreateDate = createDate,
                PCOM_Value = value,
                PCOM_ValueTag = valueTag,
                PCOM_ValueInt = valueInt,
                PCOM_ValueDate = valueDate,
                PCOM_Properties = properties,
                PCOM_AnchorId = anchorId
            };
        }
    }
}
