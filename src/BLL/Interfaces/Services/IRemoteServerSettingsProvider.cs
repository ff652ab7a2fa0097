/*
 * Supplies the RemoteServerSettings that callers read through one Get call.
 */
using Dashboard.Backend.BLL.DTO.Config;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IRemoteServerSettingsProvider
    {
        RemoteServerSettings Get();
    }
}
