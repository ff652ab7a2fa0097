using AutoMapper;
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Response.Auth;
using Dashboard.Backend.DAL.DTO.Log;
using Dashboard.Backend.DAL.DTO.Setting;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Mapping.AutoMapper
{
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            CreateMap<User, UserDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.USR_ID))
                .ForMember(d => d.Email, o => o.MapFrom(s => s.USR_Email))
                .ForMember(d => d.Type, o => o.MapFrom(s => s.USR_Type))
                .ForMember(d => d.UsePublish, o => o.MapFrom(s => s.USR_UsePublish))
                .ForMember(d => d.Pages, o => o.MapFrom(s => s.USR_Pages));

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

            CreateMap<Setting, SettingDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.SET_ID))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.SET_Name))
                .ForMember(d => d.Value, o => o.MapFrom(s => s.SET_Value))
                .ForMember(d => d.Type, o => o.MapFrom(s => s.SET_Type))
                .ForMember(d => d.ParentId, o => o.MapFrom(s => s.SET_ParentID))
                .ReverseMap()
                .ForMember(s => s.SET_ID, o => o.MapFrom(d => d.Id ?? 0));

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
        }
    }
}
