using System.ComponentModel;

namespace Dashboard.Backend.DAL.Enums
{
    public class Enums
    {
        /// <summary>The category of an audit row (LOG_Type); 0 stands for "any" in the log filter.</summary>
        public enum LogType
        {
            Insert = 1,
            Update,
            Delete,
            Error,
            WARNING,
            RequestLog,
            Setting,
            Page,
            PAGE_TYPE,
            Menu,
            File,
            FILE_MANAGER,
            FORM,
            HtmlApp,
            Package,
            PackSync,
            Publish,
            TryPublish,
            PagePublish,
            PageComponentPublish,
            PageMenuPublish,
            PageSettingPublish,
            FileFlowTypesPublish,
            VRSVersionRollback
        }

        /// <summary>
        /// What an API key may do: the AI endpoints check the first five; GetAll, Add and Update are
        /// the API-key management permissions (Permissions:1000-1002).
        /// </summary>
        public enum ApiKeyPermission
        {
            [Description("İçerik okuma")]
            ContentRead = 1,
            [Description("İçerik yazma")]
            ContentWrite = 2,
            [Description("Paket gönderme")]
            PackageSubmit = 3,
            [Description("Paket onaylama")]
            PackageApprove = 4,
            [Description("Paket görüntüleme")]
            PackageView = 5,
            [Description("API anahtarlarını görme")]
            GetAll = 1000,
            [Description("API anahtarı ekleme")]
            Add = 1001,
            [Description("API anahtarı güncelleme")]
            Update = 1002
        }

        /// <summary>The forms of the site; FRM_Type holds the number.</summary>
        public enum FormType
        {
            [Description("İletişim Formu")]
            Contact = 1,
            [Description("İş Başvurusu")]
            JobApplication = 2,
            [Description("E-Bülten Kaydı")]
            Newsletter = 3
        }

        /// <summary>Table prefixes, written into audit rows as "{prefix}_{TABLE}".</summary>
        public enum DBKeys
        {
            MNU
        }

        /// <summary>The actions audit rows name.</summary>
        public enum LogAction
        {
            ADD,
            EDIT,
            COPY,
            DELETE
        }
    }
}
