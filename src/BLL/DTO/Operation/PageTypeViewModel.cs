/*
 * View model wrapping a single PageTypeDto for page type operations.
 */
using Dashboard.Backend.DAL.DTO.PageType;

namespace Dashboard.Backend.BLL.DTO.Operation
{
    public class PageTypeViewModel
    {
        public PageTypeDto PageTypeDto { get; set; }
    }
}
