/*
 * Checks a captcha token, which may be null, and answers the outcome as a boolean response.
 */
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface ICaptchaManager
    {
        GenericResponse<bool> Control(string? recaptchaToken);
    }
}
