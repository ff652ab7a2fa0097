using AutoMapper;
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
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
        }
    }
}
