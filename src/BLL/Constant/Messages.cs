/*
 * Fixed message texts returned to users: the root page title in Turkish and English, then Turkish
 * texts for not found, success, error and delete, and for refusing to delete a page type in use or
 * to publish under an unapproved page or parent.
 */
namespace Dashboard.Backend.BLL.Constant
{
    public static class Messages
    {
        public const string RootPageTR = "Ana Sayfa";
        public const string RootPageEn = "Home Page";
        public const string ContentNotFound = "İçerik bulunamadı";
        public const string Success = "İşlem başarıyla tamamlandı";
        public const string Error = "İşlem sırasında bir hata oluştu";
        public const string PageTypeUsing = "Bu sayfa tipi sayfalarda kullanıldığı için silinemez";
        public const string Delete = "Silme işlemi başarılı";
        public const string PublishNotConfirmedPage = "Bağlı olduğu sayfa yayında değil, önce sayfayı onaylayınız!";
        public const string PublishNotConfirmedParent = "Üst sayfası onaylanmayan bir sayfa yayına alınamaz, önce üst sayfasını onaylayınız!";
    }
}
