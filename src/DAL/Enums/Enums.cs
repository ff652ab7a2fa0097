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
            Form,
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
    }
}
