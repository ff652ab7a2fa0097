/*
 * Password change body: the old and new password plus a recaptcha token, all nullable.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Auth
{
    public class ChangePasswordRequest
    {
        public string? OldPassword { get; set; }
        public string? NewPassword { get; set; }
        public string? recaptcha { get; set; }
    }
}
