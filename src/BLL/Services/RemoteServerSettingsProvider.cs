/*
 * Builds the remote server settings from the full setting list, reading three entries by exact
 * name; a name with no row leaves that field null.
 */
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.Interfaces.Services;

namespace Dashboard.Backend.BLL.Services
{
    /// <summary>Reads the next server's address and sync user from the settings (SET_SETTING).</summary>
    public class RemoteServerSettingsProvider : IRemoteServerSettingsProvider
    {
        private readonly ISettingService _settingService;

        public RemoteServerSettingsProvider(ISettingService settingService)
        {
            _settingService = settingService;
        }

        public RemoteServerSettings Get()
        {
            // Waits on the async list and loads every setting on each call, so each Get queries
            // again.
            var settings = _settingService.GetList().Result.Data;
            // With repeated names, the first row in the returned order wins.
            string? Value(string name) => settings.FirstOrDefault(s => s.SET_Name == name)?.SET_Value;
            return new RemoteServerSettings
            {
                NextCmsUrl = Value("nextCmsUrl"),
                NextCmsUsername = Value("nextCmsUsername"),
                NextCmsPassword = Value("nextCmsPassword")
            };
        }
    }
}
