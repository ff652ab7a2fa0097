namespace Dashboard.Backend.DAL.DTO.User
{
    public class UserForLoginDto
    {
        public string? Email { get; set; }
        public string? Password { get; set; }
        public string? Recaptcha { get; set; }
    }
}
