/*
 * View model carrying one Form entity as it is stored.
 */
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.DTO.Dashboard.ViewModel
{
    public class FormViewModel
    {
        public Form Form { get; set; }
    }
}
