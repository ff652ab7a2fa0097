/*
 * Creates and reads publish packages. Each package is a JSON snapshot of one page, menu, file,
 * setting, page component, container or page-order list, stored in a Package row whose id columns
 * say what it covers. Readers find packages by status, by page, or as the newest approved package
 * for an item. CommandAsync runs a SQL script in one transaction. Content is read untracked, so
 * building a snapshot does not attach those rows to the context.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Request.Publish.PContainer;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Entity;
using Entities.Dtos.PFile;
using Entities.Dtos.PMenu;
using Entities.Dtos.PPage;
using Entities.Dtos.PPageOrder;
using Entities.Dtos.PPcom;
using Entities.Dtos.PSetting;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Stubs.SqlServer;

namespace Dashboard.Backend.BLL.Services
{
    public class PublishService : EfEntityRepository<Package>, IPublishService
    {
        /// <summary>
        /// Turns a null lookup into a failed result with the given message and anything else into a
        /// success.
        /// </summary>
        private static ServiceResult<T> Found<T>(T data, string missing) =>
            data == null ? new ServiceResult<T> { Message = missing } : new ServiceResult<T> { Success = true, Data = data };

        public async Task<ServiceResult<object>> AddPackageAsync(AddInput input, int userId)
        {
            // PACK_CreateDate is local server time.
            var pack = new Package { PACK_Type = input.type, PACK_UserID = userId, PACK_Note = input.note, PACK_CreateDate = DateTime.Now };
            object content = null;
            // Each case reads its item untracked, builds its snapshot model and fills the id
            // columns that the later lookups match on.
            switch (input.type)
            {
                case PackTypes.Page:
                    var page = Context.Pages.AsNoTracking().FirstOrDefault(p => p.PAG_ID == input.id);
                    content = page == null ? null : new PageModel(page);
                    pack.PACK_PageID = page?.PAG_ID;
                    break;
                case PackTypes.Menu:
                    // All menus are loaded so that MenuModel gets the whole list along with the
                    // chosen menu.
                    var menus = Context.Menus.AsNoTracking().ToList();
                    var menu = menus.FirstOrDefault(m => m.MNU_ID == input.id);
                    content = menu == null ? null : new MenuModel(menu, menus);
                    pack.PACK_MenuID = menu?.MNU_ID;
                    break;
                case PackTypes.File:
                    var file = Context.Files.AsNoTracking().FirstOrDefault(f => f.FL_ID == input.id);
                    content = file == null ? null : new FileModel(file, null);
                    pack.PACK_FileID = file?.FL_ID;
                    break;
                case PackTypes.Setting:
                    var setting = Context.Settings.AsNoTracking().FirstOrDefault(s => s.SET_ID == input.id);
                    content = setting == null ? null : new SettingModel(setting);
                    pack.PACK_SettingID = setting?.SET_ID;
                    break;
                case PackTypes.Component:
                    // Reuses the page-wide load below, so the snapshot carries the component's
                    // children.
                    var pcom = (await GetPageComponentByIdAsync(input.id)).Data;
                    content = pcom == null ? null : new PcomModel(pcom);
                    pack.PACK_PcomID = pcom?.PCOM_ID;
                    // A component package also records its page and container, so page-based
                    // package queries find it too.
                    pack.PACK_PageID = pcom?.PCOM_PageID;
                    pack.PACK_ContainerID = pcom?.PCOM_ContainerID;
                    break;
                case PackTypes.Container:
                    var container = Context.Containers.AsNoTracking().FirstOrDefault(c => c.CON_ID == input.id);
                    content = container == null ? null : new PContainerModel(container);
                    pack.PACK_ContainerID = container?.CON_ID;
                    pack.PACK_PageID = container?.CON_PageID;
                    break;
                case PackTypes.ComponentOrder:
                    // For page order, id 0 means the top level; it becomes a null parent, so the
                    // root pages are captured.
                    int? parentId = input.id == 0 ? null : input.id;
                    var items = Context.Pages.AsNoTracking().Where(p => p.PAG_ParentID == parentId).Select(p => new PageOrderItem { id = p.PAG_ID, order = p.PAG_Order }).ToList();
                    // A parent with no child pages counts as content not found.
                    content = items.Count == 0 ? null : new PageOrderModel { parentId = parentId, items = items };
                    // PACK_PageID holds the parent here, and it is null for the top level.
                    pack.PACK_PageID = parentId;
                    break;
                default:
                    // An unknown type returns at once without saving anything.
                    return new ServiceResult<object> { Message = "Geçersiz paket tipi: " + input.type };
            }

            // A missing item leaves content null, and nothing is inserted.
            if (content == null)
            {
                return new ServiceResult<object> { Message = Messages.ContentNotFound };
            }
            pack.PACK_Object = JsonConvert.SerializeObject(content);
            Insert(pack);
            // Data is PACK_ID as read after Insert.
            return new ServiceResult<object> { Success = true, Data = pack.PACK_ID };
        }

        public Task AddPackageObjAsync(Package package)
        {
            // Inserts a new Package built from the given one, not the given object itself.
            Insert(new Package(package));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ordered by PACK_ID, so packages come back in id order.
        /// </summary>
        private Task<ServiceResult<List<Package>>> Packages(Expression<Func<Package, bool>> predicate) =>
            Task.FromResult(new ServiceResult<List<Package>> { Success = true, Data = Query.Where(predicate).OrderBy(p => p.PACK_ID).ToList() });

        public Task<ServiceResult<List<Package>>> GetPackageListByStatusAsync(int status) => Packages(p => p.PACK_Status == status);

        public Task<ServiceResult<List<Package>>> GetPackageListByStatusAndPageIdsAsync(int status, IEnumerable<int> pageIds)
        {
            // Cast to int? so Contains matches the nullable PACK_PageID; packages with no page
            // never match.
            var ids = pageIds.Select(id => (int?)id).ToList();
            return Packages(p => p.PACK_Status == status && ids.Contains(p.PACK_PageID));
        }

        public Task<ServiceResult<Package>> GetPackageByIdAsync(int id) => Task.FromResult(Found(Query.FirstOrDefault(p => p.PACK_ID == id), "Paket bulunamadı"));

        public Task<ServiceResult<bool>> UpdatePackageAsync(Package package)
        {
            Modify(package);
            return Task.FromResult(new ServiceResult<bool> { Success = true, Data = true });
        }

        public Task UpdatePackagesRangeAsync(List<Package> packages)
        {
            ModifyRange(packages);
            return Task.CompletedTask;
        }

        /// <summary>The newest approved package other than the given one (the one being withdrawn).</summary>
        private Task<ServiceResult<Package>> LastApproved(int exceptPackageId, Expression<Func<Package, bool>> predicate) =>
            Task.FromResult(Found(Query.Where(p => p.PACK_Status == 1 && p.PACK_ID != exceptPackageId).Where(predicate).OrderByDescending(p => p.PACK_ApproveDate).ThenByDescending(p => p.PACK_ID).FirstOrDefault(), "Onaylı paket bulunamadı"));

        /// <summary>
        /// The page lookup also checks PACK_Type, because component, container and page-order
        /// packages set PACK_PageID as well.
        /// </summary>
        public Task<ServiceResult<Package>> GetLastApprovedPackageByPageIdAsync(int pageId, int exceptPackageId) => LastApproved(exceptPackageId, p => p.PACK_Type == PackTypes.Page && p.PACK_PageID == pageId);

        /// <summary>
        /// In AddPackageAsync, menu, file and setting ids are each set only by their own package
        /// type, so these lookups add no type check.
        /// </summary>
        public Task<ServiceResult<Package>> GetLastApprovedPackageByMenuIdAsync(int menuId, int exceptPackageId) => LastApproved(exceptPackageId, p => p.PACK_MenuID == menuId);

        public Task<ServiceResult<Package>> GetLastApprovedPackageByFileIdAsync(int fileId, int exceptPackageId) => LastApproved(exceptPackageId, p => p.PACK_FileID == fileId);

        public Task<ServiceResult<Package>> GetLastApprovedPackageBySettingIdAsync(int settingId, int exceptPackageId) => LastApproved(exceptPackageId, p => p.PACK_SettingID == settingId);

        public Task<ServiceResult<Package>> GetLastApprovedPackageByPcomIdAsync(int pcomId, int exceptPackageId) => LastApproved(exceptPackageId, p => p.PACK_Type == PackTypes.Component && p.PACK_PcomID == pcomId);

        public ServiceResult<List<Menu>> GetMenuList() => new() { Success = true, Data = Context.Menus.AsNoTracking().ToList() };

        public ServiceResult<Page> GetPageByID(int id) => Found(Context.Pages.AsNoTracking().FirstOrDefault(p => p.PAG_ID == id), "Sayfa bulunamadı");

        public Task<ServiceResult<Page>> GetPageByIdAsync(int id) => Task.FromResult(GetPageByID(id));

        public ServiceResult<PageType> GetPageType(int? id) => Found(Context.PageTypes.AsNoTracking().FirstOrDefault(t => t.PGT_ID == id), "Sayfa tipi bulunamadı");

        public ServiceResult<Container> GetPageContainerByID(int id) => Found(Context.Containers.AsNoTracking().FirstOrDefault(c => c.CON_ID == id), "Container bulunamadı");

        public Task<ServiceResult<PageComponent>> GetPageComponentByIdAsync(int id)
        {
            // An unknown id leaves pageId null; the result still ends as not found, since no
            // loaded row has that id.
            var pageId = Context.PageComponents.Where(p => p.PCOM_ID == id).Select(p => (int?)p.PCOM_PageID).FirstOrDefault();
            // Loads every component of that page, so children at any depth can be linked in
            // memory.
            var pcoms = Context.PageComponents.AsNoTracking().Include(p => p.PComponent).Where(p => p.PCOM_PageID == pageId).ToList();
            var children = pcoms.ToLookup(p => p.PCOM_ParentID);
            // Each component gets its direct children sorted by PCOM_Order and then PCOM_ID; since
            // all rows share the lookup, the returned component carries its whole subtree.
            pcoms.ForEach(p => p.subPcoms = children[p.PCOM_ID].OrderBy(c => c.PCOM_Order).ThenBy(c => c.PCOM_ID).ToList());
            return Task.FromResult(Found(pcoms.FirstOrDefault(p => p.PCOM_ID == id), "Bileşen bulunamadı"));
        }

        /// <summary>The script goes through a plain command: its JSON values may hold braces that EF's raw SQL would read as holes.</summary>
        public async Task<ServiceResult<bool>> CommandAsync(SqlScript script)
        {
            try
            {
                await using var context = Context;
                var connection = context.Database.GetDbConnection();
                // The context's connection is opened only when it is not already open.
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    await connection.OpenAsync();
                }
                // One transaction per script: a statement that fails undoes the ones before it.
                await using var transaction = await connection.BeginTransactionAsync();
                await using var command = connection.CreateCommand();
                command.Transaction = transaction;
                // The script text goes through SqlServerToSqliteInterceptor.Rewrite, while its
                // parameters are added separately below and are left untouched.
                command.CommandText = SqlServerToSqliteInterceptor.Rewrite(script.ToString());
                foreach (var (name, value) in script.Parameters)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = name;
                    // ADO.NET needs DBNull.Value to send SQL NULL; a plain null Value is not read
                    // as NULL.
                    parameter.Value = value ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                await command.ExecuteNonQueryAsync();
                // Commits only after the whole script has run; on an exception the transaction is
                // disposed uncommitted, which rolls it back.
                await transaction.CommitAsync();
                return new ServiceResult<bool> { Success = true, Data = true };
            }
            catch (Exception ex)
            {
                // Any failure, whether opening, running or committing, comes back as a failed
                // result holding the exception message instead of being thrown.
                return new ServiceResult<bool> { Message = ex.Message };
            }
        }

        /// <summary>
        /// Blocks on the async version and returns its result.
        /// </summary>
        public ServiceResult<bool> Command(SqlScript script) => CommandAsync(script).Result;
    }
}
