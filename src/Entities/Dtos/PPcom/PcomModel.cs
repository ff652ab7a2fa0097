using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish.PContainer;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Utilities;
using Dashboard.Backend.DAL.Entity;

namespace Entities.Dtos.PPcom
{
    /// <summary>
    /// A page component with its field rows (subPcomModels), its component and the containers it
    /// sits in, as it travels between servers and into version snapshots.
    /// </summary>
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
            componentModel = pcom.PComponent == null ? null : new ComponentModel(pcom.PComponent);
            subPcomModels = (pcom.subPcoms ?? new List<PageComponent>()).Select(sub => new PcomModel(sub)).ToList();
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
        public ComponentModel? componentModel { get; set; }
        /// <summary>The containers the tree sits in, each after its parent, for a receiver that lacks them.</summary>
        public List<PContainerModel>? containerModels { get; set; }
        public bool isPublishPackage { get; set; }

        /// <summary>
        /// The insert of this one row with its id. Unless skipDownload, files it links to
        /// ("uploads/...") that this server lacks are fetched from the sending server; what fails
        /// goes into downloadErrors.
        /// </summary>
        public static SqlScript InsertScriptFromPcomModel(PcomModel m, BaseConfig baseConfig, ProxyConfig proxyConfig, RemoteServerSettings servers, bool skipDownload, List<string> downloadErrors)
        {
            if (m == null)
            {
                return new SqlScript();
            }
            if (!skipDownload && PublishFileTransfer.IsUploadsLink(m.value))
            {
                try
                {
                    FileDownloader.FileDownloadForPublishAsync(m.value, baseConfig, proxyConfig, servers).Wait();
                }
                catch (Exception ex)
                {
                    downloadErrors?.Add($"{m.value}: {ex.GetBaseException().Message}");
                }
            }
            return SqlScript.From($"INSERT INTO [dbo].[PCOM_PAGE_COMPONENT] ([PCOM_ID],[PCOM_PageID],[PCOM_ComponentID],[PCOM_ParentID],[PCOM_MainPcomID],[PCOM_ContainerID],[PCOM_Name],[PCOM_Status],[PCOM_Order],[PCOM_CreateDate],[PCOM_Value],[PCOM_ValueTag],[PCOM_ValueInt],[PCOM_ValueDate],[PCOM_Properties],[PCOM_AnchorId]) VALUES ({m.id},{m.pageId},{m.componentId},{m.parentId},{m.mainPcomId},{m.containerId},{m.name},{m.status},{m.order},{m.createDate ?? DateTime.Now},{m.value},{m.valueTag},{m.valueInt},{m.valueDate},{m.properties},{m.anchorId});");
        }

        public static SqlScript DeleteQueryPCOM_PAGE_COMPONENT(int id) => SqlScript.From($"DELETE FROM [dbo].[PCOM_PAGE_COMPONENT] WHERE [PCOM_ID] = {id};");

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
