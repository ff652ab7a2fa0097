// Stand-in for hosts that can't be had here (DESIGN.md), one small program for all of them, with
// its settings in standin.json:
// - the reCAPTCHA verify endpoint: issues tokens (POST /captcha/token) and verifies each one once
//   against Captcha:Secret (POST /recaptcha/api/siteverify, form fields secret and response);
// - the public site: its cache server (GET /cache/clear, /cache/clear-page-cache, with the token
//   Site:CacheToken or basic auth) and its front end (/api/clear-cache, /clear-cache, with the
//   secret Site:FeSecret). It keeps every call it gets; GET /site/calls lists them. Its form API
//   keeps what visitors submit (POST /api/form, {typeId, fields}) and lists it by type and search
//   text (GET /api/form/list?typeid=&search=).
// - the mail server: an SMTP server (package SmtpServer) on Smtp:Port keeps what it is sent,
//   read with MimeKit; GET /smtp/messages lists it (to, subject, body).
using System.Collections.Concurrent;
using System.Text;

namespace Stubs
{
    public static class StandInApp
    {
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "standin.json"), optional: true);
            builder.Configuration.AddCommandLine(args);
            var app = builder.Build();
            var config = app.Configuration;
            var captchaTokens = new ConcurrentDictionary<string, bool>();
            var siteCalls = new ConcurrentQueue<string>();

            app.MapPost("/captcha/token", () =>
            {
                var token = Guid.NewGuid().ToString("N");
                captchaTokens[token] = true;
                return new { token };
            });

            app.MapPost("/recaptcha/api/siteverify", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var success = form["secret"] == config["Captcha:Secret"] && captchaTokens.TryRemove(form["response"].ToString(), out _);
                return new { success };
            });

            IResult ClearCache(HttpRequest request, bool allowed)
            {
                siteCalls.Enqueue($"{request.Method} {request.Path}{request.QueryString}");
                return allowed
                    ? Results.Json(new { success = true, message = "Önbellek temizlendi", data = (object)null })
                    : Results.Json(new { success = false, message = "Yetkisiz", data = (object)null }, statusCode: 401);
            }

            bool BasicAuth(HttpRequest request)
            {
                var expected = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{config["Site:BasicAuthUsername"]}:{config["Site:BasicAuthPassword"]}"));
                return request.Headers.Authorization.ToString() == "Basic " + expected;
            }

            foreach (var path in new[] { "/cache/clear", "/cache/clear-page-cache" })
            {
                app.MapGet(path, (HttpRequest request) => ClearCache(request, request.Query["token"] == config["Site:CacheToken"] || BasicAuth(request)));
            }
            foreach (var path in new[] { "/api/clear-cache", "/clear-cache" })
            {
                app.MapMethods(path, new[] { "GET", "POST" }, (HttpRequest request) => ClearCache(request, request.Query["secret"] == config["Site:FeSecret"] || BasicAuth(request)));
            }
            app.MapGet("/site/calls", () => siteCalls.ToArray());

            var forms = new ConcurrentQueue<(int Id, int TypeId, Dictionary<string, string> Fields)>();
            app.MapPost("/api/form", (SiteForm form) =>
            {
                var id = forms.Count + 1;
                forms.Enqueue((id, form.TypeId, form.Fields));
                return new { id };
            });
            app.MapGet("/api/form/list", (int typeid, string? search) =>
            {
                var found = forms.Where(f => f.TypeId == typeid && (string.IsNullOrEmpty(search) || f.Fields.Values.Any(v => v.Contains(search, StringComparison.OrdinalIgnoreCase)))).ToList();
                var datas = found.SelectMany(f => f.Fields.Select(field => new { FDT_FormID = f.Id, FDT_Name = field.Key, FDT_Value = field.Value })).ToList();
                return Results.Json(new { Datas = datas, Fields = found.SelectMany(f => f.Fields.Keys).Distinct().ToList(), TotalCount = found.Count, Status = true, Message = "" }, new System.Text.Json.JsonSerializerOptions());
            });

            var mails = new ConcurrentQueue<object>();
            var smtpOptions = new SmtpServer.SmtpServerOptionsBuilder().ServerName("localhost").Port(config.GetValue("Smtp:Port", 2525)).Build();
            var smtpServices = new SmtpServer.ComponentModel.ServiceProvider();
            smtpServices.Add(new MailStore(mails));
            var smtp = new SmtpServer.SmtpServer(smtpOptions, smtpServices);
            app.Lifetime.ApplicationStarted.Register(() => _ = smtp.StartAsync(app.Lifetime.ApplicationStopping));
            app.MapGet("/smtp/messages", () => mails.ToArray());

            return app;
        }

        public static void Main(string[] args) => Create(args).Run();
    }

    public record SiteForm(int TypeId, Dictionary<string, string> Fields);

    public class MailStore : SmtpServer.Storage.MessageStore
    {
        private readonly ConcurrentQueue<object> _mails;

        public MailStore(ConcurrentQueue<object> mails) => _mails = mails;

        public override async Task<SmtpServer.Protocol.SmtpResponse> SaveAsync(SmtpServer.ISessionContext context, SmtpServer.IMessageTransaction transaction, System.Buffers.ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            var message = await MimeKit.MimeMessage.LoadAsync(new MemoryStream(System.Buffers.BuffersExtensions.ToArray(buffer)), cancellationToken);
            _mails.Enqueue(new { to = message.To.Mailboxes.Select(m => m.Address).ToList(), subject = message.Subject, body = message.HtmlBody ?? message.TextBody });
            return SmtpServer.Protocol.SmtpResponse.Ok;
        }
    }
}
