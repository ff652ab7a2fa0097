/*
 * Reads forms with their FormDatas and writes them through a context of its own. Add and Update
 * reset ids to 0 so the database gives out new keys. Update replaces a form's data rows by
 * deleting the old ones before the incoming ones are added.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.BLL.Services
{
    public class FormService : EfEntityRepository<Form>, IFormService
    {
        public ServiceResult<Form> GetById(int id)
        {
            var form = Query.Include(f => f.FormDatas).FirstOrDefault(f => f.FRM_ID == id);
            return form == null ? new ServiceResult<Form> { Message = "Form bulunamadı" } : new ServiceResult<Form> { Success = true, Data = form };
        }

        public ServiceResult<List<Form>> GetList() => new() { Success = true, Data = Query.Include(f => f.FormDatas).ToList() };

        public async Task<ServiceResult<Form>> Add(Form form)
        {
            // Zeroing the form id and every data id makes EF treat them all as new rows, so the
            // database issues their keys.
            form.FRM_ID = 0;
            form.FormDatas.ForEach(d => d.FDT_ID = 0);
            await using var context = Context;
            context.Forms.Add(form);
            await context.SaveChangesAsync();
            return new ServiceResult<Form> { Success = true, Data = form };
        }

        public async Task<ServiceResult<bool>> Update(Form form)
        {
            // Checks existence first, so a missing form returns a message instead of failing at
            // save.
            if (!Query.Any(f => f.FRM_ID == form.FRM_ID))
            {
                return new ServiceResult<bool> { Message = "Form bulunamadı" };
            }

            await using var context = Context;
            // An empty FormDatas list keeps the stored data rows; only a non-empty list replaces
            // them.
            if (form.FormDatas.Count > 0)
            {
                // ExecuteDeleteAsync runs at once, outside SaveChangesAsync, so the old rows are
                // gone before the new ones are saved.
                await context.FormDatas.Where(d => d.FDT_FormID == form.FRM_ID).ExecuteDeleteAsync();
                form.FormDatas.ForEach(d => { d.FDT_ID = 0; d.FDT_FormID = form.FRM_ID; context.FormDatas.Add(d); });
            }
            // Marks the form row itself as modified, so its own columns are saved together with
            // the new data rows.
            context.Entry(form).State = EntityState.Modified;
            await context.SaveChangesAsync();
            return new ServiceResult<bool> { Success = true, Data = true };
        }

        public async Task<ServiceResult<bool>> Delete(int id)
        {
            if (!Query.Any(f => f.FRM_ID == id))
            {
                return new ServiceResult<bool> { Message = "Form bulunamadı" };
            }

            // Data rows are deleted first, so the form row has no dependants when it is removed.
            await Context.FormDatas.Where(d => d.FDT_FormID == id).ExecuteDeleteAsync();
            await Context.Forms.Where(f => f.FRM_ID == id).ExecuteDeleteAsync();
            return new ServiceResult<bool> { Success = true, Data = true };
        }
    }
}
