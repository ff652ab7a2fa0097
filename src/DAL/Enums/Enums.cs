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
