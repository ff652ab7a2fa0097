/*
 * Pairs one Page entity with a list of Page entities.
 */
namespace Dashboard.Backend.DAL.DTO.Page
{
    public class PageViewModel
    {
        public Entity.Page Page { get; set; }
        public List<Entity.Page> Pages { get; set; }
    }
}
