/*
 * Loads all menus and links each one to its sorted children in memory, and copies menu trees.
 * GetById goes through that full load, so the menu it returns has SubMenus filled. Copy inserts
 * one new row per node, depth first, wiring each clone to the new id of its copied parent.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class MenuService : EfEntityRepository<Menu>, IMenuService
    {
        public Task<ServiceResult<List<Menu>>> GetList()
        {
            var menus = Query.ToList();
            // Groups menus by parent id; the lookup gives an empty sequence for an id with no
            // children, so leaf menus get an empty list, not null.
            var children = menus.ToLookup(m => m.MNU_ParentID);
            // Every menu stays in the returned list, so a child appears both at top level and
            // under its parent.
            menus.ForEach(m => m.SubMenus = children[m.MNU_ID].OrderBy(c => c.MNU_Order).ToList());
            return Task.FromResult(new ServiceResult<List<Menu>> { Success = true, Data = menus });
        }

        public Task<ServiceResult<Menu>> GetByIdAsync(int id) => Task.FromResult(GetById(id));

        public ServiceResult<Menu> GetById(int id)
        {
            // Loads every menu to find one; GetList's task is already complete, so .Result does
            // not wait.
            var menu = GetList().Result.Data.FirstOrDefault(m => m.MNU_ID == id);
            return menu == null ? new ServiceResult<Menu> { Message = "Menü bulunamadı" } : new ServiceResult<Menu> { Success = true, Data = menu };
        }

        public Task<ServiceResult<bool>> Add(Menu menu)
        {
            Insert(menu);
            return Task.FromResult(new ServiceResult<bool> { Success = true, Data = true });
        }

        public Task<ServiceResult<bool>> Update(Menu menu)
        {
            Modify(menu);
            return Task.FromResult(new ServiceResult<bool> { Success = true, Data = true });
        }

        public Task<ServiceResult<Menu>> Copy(Menu source, int? parentId)
        {
            var copy = Clone(source, parentId);
            // Only the top copy gets the suffix; the cloned children keep their titles.
            copy.MNU_Title += " - Kopya";
            Modify(copy);
            return Task.FromResult(new ServiceResult<Menu> { Success = true, Data = copy });
        }

        private Menu Clone(Menu source, int? parentId)
        {
            var copy = new Menu
            {
                MNU_Title = source.MNU_Title,
                MNU_Url = source.MNU_Url,
                MNU_Order = source.MNU_Order,
                MNU_ParentID = parentId,
                MNU_Status = source.MNU_Status,
                MNU_Slug = source.MNU_Slug,
                MNU_Icon = source.MNU_Icon,
                MNU_Target = source.MNU_Target,
                MNU_Class = source.MNU_Class,
                MNU_Description = source.MNU_Description,
                MNU_Rel = source.MNU_Rel,
                MNU_Image = source.MNU_Image
            };
            // Insert runs before the children are cloned because each child takes copy.MNU_ID as
            // its parent id.
            Insert(copy);
            // A null SubMenus counts as no children, so a source whose children were not loaded is
            // copied alone.
            copy.SubMenus = (source.SubMenus ?? new List<Menu>()).Select(child => Clone(child, copy.MNU_ID)).ToList();
            return copy;
        }

        public Task<ServiceResult<bool>> Delete(Menu menu)
        {
            Remove(menu);
            return Task.FromResult(new ServiceResult<bool> { Success = true, Data = true });
        }
    }
}
