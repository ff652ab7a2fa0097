using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    /// <summary>Form submissions with their fields.</summary>
    public interface IFormService
    {
        ServiceResult<Form> GetById(int id);
        ServiceResult<List<Form>> GetList();
        Task<ServiceResult<Form>> Add(Form form);
        /// <summary>Saves the form; fields given with it replace the stored ones.</summary>
        Task<ServiceResult<bool>> Update(Form form);
        Task<ServiceResult<bool>> Delete(int id);
    }
}
