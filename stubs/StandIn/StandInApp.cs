// Stand-in for hosts that can't be had here (DESIGN.md): the reCAPTCHA verify endpoint. It issues
// tokens (POST /captcha/token) and verifies each one once against its secret, the setting
// Captcha:Secret (POST /recaptcha/api/siteverify, form fields secret and response).
using System.Collections.Concurrent;

namespace Stubs
{
    public static class StandInApp
    {
        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var captchaTokens = new ConcurrentDictionary<string, bool>();

            app.MapPost("/captcha/token", () =>
            {
                var token = Guid.NewGuid().ToString("N");
                captchaTokens[token] = true;
                return new { token };
            });

            app.MapPost("/recaptcha/api/siteverify", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var success = form["secret"] == app.Configuration["Captcha:Secret"] && captchaTokens.TryRemove(form["response"].ToString(), out _);
                return new { success };
            });

            return app;
        }

        public static void Main(string[] args) => Create(args).Run();
    }
}
