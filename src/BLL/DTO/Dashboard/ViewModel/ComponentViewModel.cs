/*
 * View model wrapping a single ComponentDto for the dashboard.
 */
using Dashboard.Backend.DAL.DTO;

namespace Dashboard.Backend.BLL.DTO.Dashboard.ViewModel
{
    public class ComponentViewModel
    {
        public ComponentDto ComponentDto { get; set; }
    }
}
