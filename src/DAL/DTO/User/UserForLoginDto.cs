namespace Dashboard.Backend.DAL.DTO.User
{
    public class UserForLoginDto
    {
        public string? Email { get; set; }
        /// <summary>The server-to-server callers send the e-mail as "username".</summary>
        public string? Username { set => Email ??= value; }
        public string? Password { get; set; }
        public string? Recaptcha { get; set; }
    }
}
