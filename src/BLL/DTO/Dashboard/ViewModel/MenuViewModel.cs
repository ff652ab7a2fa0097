/*
 * View model wrapping a single MenuDto for the dashboard.
 */
using Dashboard.Backend.DAL.DTO.Menu;

namespace Dashboard.Backend.BLL.DTO.Dashboard.ViewModel
{
    public class MenuViewModel
    {
        public MenuDto MenuDto { get; set; }
    }
}
