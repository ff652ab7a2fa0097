namespace Entities.Dtos.PPageOrder
{
    public class PageOrderItem
    {
        public int id { get; set; }
        public int? order { get; set; }
    }
}
