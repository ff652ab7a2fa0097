/*
 * Configures AutoMapper maps between the prefixed database entities and the dashboard DTOs.
 * Because every entity column carries a prefix such as USR_ or PAG_, each member is mapped
 * explicitly rather than by name. Maps ending in ReverseMap also turn DTOs back into entities, and
 * the Ignore calls leave members unset that have no source on the other side. In the page map,
 * PAG_Language JSON becomes a Language list, with null read as an empty array.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Response.Auth;
using Dashboard.Backend.DAL.DTO;
using Dashboard.Backend.DAL.DTO.Container;
using Dashboard.Backend.DAL.DTO.Log;
using Dashboard.Backend.DAL.DTO.Menu;
using Dashboard.Backend.DAL.DTO.Page;
using Dashboard.Backend.DAL.DTO.PageType;
using Dashboard.Backend.DAL.DTO.Setting;
using Dashboard.Backend.DAL.Entity;
using Newtonsoft.Json;

namespace Dashboard.Backend.BLL.Mapping.AutoMapper
{
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // One-way map for user lists; UserManager.GetList runs it over every user ordered by
            // id.
            CreateMap<User, UserDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.USR_ID))
                .ForMember(d => d.Email, o => o.MapFrom(s => s.USR_Email))
                .ForMember(d => d.Type, o => o.MapFrom(s => s.USR_Type))
                .ForMember(d => d.UsePublish, o => o.MapFrom(s => s.USR_UsePublish))
                .ForMember(d => d.Pages, o => o.MapFrom(s => s.USR_Pages));

            // RoleIds is read from the UserRoles navigation, so it is filled only when that
            // collection is loaded, as UserManager does with Include. Password and Recaptcha are
            // ignored and stay unset, so a mapped user carries no password into the audit log.
            CreateMap<User, UserDetailDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.USR_ID))
                .ForMember(d => d.Email, o => o.MapFrom(s => s.USR_Email))
                .ForMember(d => d.Status, o => o.MapFrom(s => s.USR_Status))
                .ForMember(d => d.Type, o => o.MapFrom(s => s.USR_Type))
                .ForMember(d => d.UsePublish, o => o.MapFrom(s => s.USR_UsePublish))
                .ForMember(d => d.Pages, o => o.MapFrom(s => s.USR_Pages))
                .ForMember(d => d.RoleIds, o => o.MapFrom(s => s.UserRoles.Select(r => r.UR_RoleID)))
                .ForMember(d => d.Password, o => o.Ignore())
                .ForMember(d => d.Recaptcha, o => o.Ignore());

            // Two-way. The reverse direction undoes the simple MapFrom paths, and the two
            // overrides turn null ids into 0: a DTO with Id null and ParentId null yields SET_ID 0
            // and SET_ParentID 0.
            CreateMap<Setting, SettingDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.SET_ID))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.SET_Name))
                .ForMember(d => d.Value, o => o.MapFrom(s => s.SET_Value))
                .ForMember(d => d.Type, o => o.MapFrom(s => s.SET_Type))
                .ForMember(d => d.ParentId, o => o.MapFrom(s => s.SET_ParentID))
                .ReverseMap()
                .ForMember(s => s.SET_ID, o => o.MapFrom(d => d.Id ?? 0))
                .ForMember(s => s.SET_ParentID, o => o.MapFrom(d => d.ParentId ?? 0));

            // One-way: no map back to Log is defined; each member copies its LOG_ column.
            CreateMap<Log, LogDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.LOG_ID))
                .ForMember(d => d.UserId, o => o.MapFrom(s => s.LOG_UserID))
                .ForMember(d => d.TableName, o => o.MapFrom(s => s.LOG_TableName))
                .ForMember(d => d.Action, o => o.MapFrom(s => s.LOG_Action))
                .ForMember(d => d.RecordId, o => o.MapFrom(s => s.LOG_RecordID))
                .ForMember(d => d.IsSuccess, o => o.MapFrom(s => s.LOG_IsSuccess))
                .ForMember(d => d.Type, o => o.MapFrom(s => s.LOG_Type))
                .ForMember(d => d.Ip, o => o.MapFrom(s => s.LOG_IP))
                .ForMember(d => d.Data, o => o.MapFrom(s => s.LOG_Data))
                .ForMember(d => d.DataAssosiated, o => o.MapFrom(s => s.LOG_DataAssosiated))
                .ForMember(d => d.ParentId, o => o.MapFrom(s => s.LOG_ParentID))
                .ForMember(d => d.Date, o => o.MapFrom(s => s.LOG_Date));

            // Dates go out in the "dd.MM.yyyy" form that Add and Edit read back.
            CreateMap<Page, PageDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.PAG_ID))
                .ForMember(d => d.Title, o => o.MapFrom(s => s.PAG_Title))
                .ForMember(d => d.Slug, o => o.MapFrom(s => s.PAG_Slug))
                .ForMember(d => d.ParentId, o => o.MapFrom(s => s.PAG_ParentID))
                .ForMember(d => d.SitemapParentId, o => o.Ignore())
                .ForMember(d => d.TypeId, o => o.MapFrom(s => s.PAG_TypeID))
                .ForMember(d => d.TypeName, o => o.MapFrom(s => s.PAG_TypeName))
                .ForMember(d => d.OnlineDate, o => o.MapFrom(s => s.PAG_OnlineDate == null ? null : s.PAG_OnlineDate.Value.ToString("dd.MM.yyyy")))
                .ForMember(d => d.OfflineDate, o => o.MapFrom(s => s.PAG_OfflineDate == null ? null : s.PAG_OfflineDate.Value.ToString("dd.MM.yyyy")))
                .ForMember(d => d.Status, o => o.MapFrom(s => s.PAG_Status))
                .ForMember(d => d.PublishStatus, o => o.MapFrom(s => s.PAG_PublishStatus))
                .ForMember(d => d.Order, o => o.MapFrom(s => s.PAG_Order))
                .ForMember(d => d.Lang, o => o.MapFrom(s => s.PAG_Lang))
                .ForMember(d => d.Description, o => o.MapFrom(s => s.PAG_Metadescription))
                .ForMember(d => d.MetaTag, o => o.MapFrom(s => s.PAG_Metatag))
                .ForMember(d => d.MetaTitle, o => o.MapFrom(s => s.PAG_Metatitle))
                .ForMember(d => d.ExtraMetaTag, o => o.MapFrom(s => s.PAG_ExtraMetaTag))
                .ForMember(d => d.CssClass, o => o.MapFrom(s => s.PAG_CssClass))
                .ForMember(d => d.RedirectUrl, o => o.MapFrom(s => s.PAG_RedirectUrl))
                .ForMember(d => d.RedirectStatusCode, o => o.MapFrom(s => s.PAG_RedirectStatusCode))
                .ForMember(d => d.ShowInSearch, o => o.MapFrom(s => s.PAG_ShowInSearch))
                .ForMember(d => d.ShowInSitemap, o => o.MapFrom(s => s.PAG_ShowInSitemap))
                .ForMember(d => d.MetaIndex, o => o.MapFrom(s => s.PAG_MetaIndex))
                .ForMember(d => d.MetaFollow, o => o.MapFrom(s => s.PAG_MetaFollow))
                .ForMember(d => d.Languages, o => o.MapFrom(s => JsonConvert.DeserializeObject<List<Language>>(s.PAG_Language ?? "[]")))
                .ForMember(d => d.Language, o => o.Ignore())
                .ForMember(d => d.Preview, o => o.MapFrom(s => s.Preview));

            // ReverseMap without overrides, so a PageTypeDto maps back onto all seven PGT_ members
            // it was read from.
            CreateMap<PageType, PageTypeDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.PGT_ID))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.PGT_Name))
                .ForMember(d => d.Components, o => o.MapFrom(s => s.PGT_Components))
                .ForMember(d => d.Slug, o => o.MapFrom(s => s.PGT_Slug))
                .ForMember(d => d.Status, o => o.MapFrom(s => s.PGT_Status))
                .ForMember(d => d.HasSubPage, o => o.MapFrom(s => s.PGT_HasSubPage))
                .ForMember(d => d.CssClass, o => o.MapFrom(s => s.PGT_CssClass))
                .ReverseMap();

            // TypeSlug is read through the ComponentType navigation, so it is filled only when
            // that navigation is loaded. Children is left unset. On the way back ComponentType is
            // ignored, so a DTO never builds a ComponentType object and the link rests on
            // COM_TypeID alone.
            CreateMap<Component, ComponentDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.COM_ID))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.COM_Name))
                .ForMember(d => d.Slug, o => o.MapFrom(s => s.COM_Slug))
                .ForMember(d => d.ParentId, o => o.MapFrom(s => s.COM_ParentID))
                .ForMember(d => d.TypeId, o => o.MapFrom(s => s.COM_TypeID))
                .ForMember(d => d.TypeSlug, o => o.MapFrom(s => s.ComponentType.CMT_Slug))
                .ForMember(d => d.Order, o => o.MapFrom(s => s.COM_Order))
                .ForMember(d => d.Properties, o => o.MapFrom(s => s.COM_Properties))
                .ForMember(d => d.ShowInList, o => o.MapFrom(s => s.COM_ShowInList))
                .ForMember(d => d.Status, o => o.MapFrom(s => s.COM_Status))
                .ForMember(d => d.CreateDate, o => o.MapFrom(s => s.COM_CreateDate))
                .ForMember(d => d.Children, o => o.Ignore())
                .ReverseMap()
                .ForMember(s => s.ComponentType, o => o.Ignore());

            // One-way: no reverse map is defined for component types.
            CreateMap<ComponentType, ComponentTypeDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.CMT_ID))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.CMT_Name))
                .ForMember(d => d.Slug, o => o.MapFrom(s => s.CMT_Slug));

            // One-way; SubContainers is ignored, so each container maps flat and any nesting by
            // ParentId is not built here.
            CreateMap<Container, ContainerDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.CON_ID))
                .ForMember(d => d.PageId, o => o.MapFrom(s => s.CON_PageID))
                .ForMember(d => d.ParentId, o => o.MapFrom(s => s.CON_ParentID))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.CON_Name))
                .ForMember(d => d.Slug, o => o.MapFrom(s => s.CON_Slug))
                .ForMember(d => d.Order, o => o.MapFrom(s => s.CON_Order))
                .ForMember(d => d.Status, o => o.MapFrom(s => s.CON_Status))
                .ForMember(d => d.Css, o => o.MapFrom(s => s.CON_CSS))
                .ForMember(d => d.SubContainers, o => o.Ignore());

            // Two-way; on the way back SubMenus is ignored, so mapping a MenuDto to a Menu never
            // fills the child collection and only MNU_ParentID carries the link.
            CreateMap<Menu, MenuDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.MNU_ID))
                .ForMember(d => d.Title, o => o.MapFrom(s => s.MNU_Title))
                .ForMember(d => d.Url, o => o.MapFrom(s => s.MNU_Url))
                .ForMember(d => d.Order, o => o.MapFrom(s => s.MNU_Order))
                .ForMember(d => d.ParentId, o => o.MapFrom(s => s.MNU_ParentID))
                .ForMember(d => d.Status, o => o.MapFrom(s => s.MNU_Status))
                .ForMember(d => d.Slug, o => o.MapFrom(s => s.MNU_Slug))
                .ForMember(d => d.Icon, o => o.MapFrom(s => s.MNU_Icon))
                .ForMember(d => d.Target, o => o.MapFrom(s => s.MNU_Target))
                .ForMember(d => d.MenuClass, o => o.MapFrom(s => s.MNU_Class))
                .ForMember(d => d.Description, o => o.MapFrom(s => s.MNU_Description))
                .ForMember(d => d.Rel, o => o.MapFrom(s => s.MNU_Rel))
                .ForMember(d => d.Image, o => o.MapFrom(s => s.MNU_Image))
                .ReverseMap()
                .ForMember(s => s.SubMenus, o => o.Ignore());
        }
    }
}
