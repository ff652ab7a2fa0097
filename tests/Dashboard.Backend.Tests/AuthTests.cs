using System.Net;
using System.Net.Http.Json;
using Dashboard.Backend.BLL.Security.Hashing;
using Dashboard.Backend.DAL.Entity;
using static Dashboard.Backend.Tests.BackendFactory;

namespace Dashboard.Backend.Tests
{
    [Collection("backend")]
    public class AuthTests
    {
        private readonly BackendFactory _factory;

        public AuthTests(BackendFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Sends the refresh token only as a cookie on a fresh request. EscapeDataString
        /// percent-encodes characters such as '+', '/' or '=' that the token may hold.
        /// </summary>
        private static HttpRequestMessage WithCookie(string path, string refreshToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path);
            request.Headers.Add("Cookie", "refreshToken=" + Uri.EscapeDataString(refreshToken));
            return request;
        }

        [Fact]
        public async Task Login_GivesTokenAndRefreshCookie()
        {
            var response = await _factory.Login(AdminEmail, AdminPassword);
            var body = await Json(response);

            Assert.True(body["success"]!.GetValue<bool>());
            // Three dot-separated parts: the header, payload and signature of a JWT.
            Assert.Equal(3, body["data"]!["token"]!.GetValue<string>().Split('.').Length);
            // The body's refreshYoken carries the same value as the refreshToken cookie.
            Assert.Equal(body["data"]!["refreshYoken"]!.GetValue<string>(), RefreshCookie(response));
        }

        [Fact]
        public async Task Login_RefusesWrongPasswordMissingCaptchaAndUsedCaptcha()
        {
            var wrongPassword = await Json(await _factory.Login(AdminEmail, "wrong"));
            Assert.False(wrongPassword["success"]!.GetValue<bool>());
            Assert.Equal("Kullanıcı adı veya şifre hatalı", wrongPassword["message"]!.GetValue<string>());

            // The password is correct here, so the captcha check alone refuses the login.
            var noCaptcha = await Json(await _factory.Login(AdminEmail, AdminPassword, withCaptcha: false));
            Assert.Equal("Captcha doğrulama hatası", noCaptcha["message"]!.GetValue<string>());

            var recaptcha = await _factory.CaptchaToken();
            await _factory.Client().PostAsJsonAsync("/auth/login", new { email = AdminEmail, password = AdminPassword, recaptcha });
            var reused = await Json(await _factory.Client().PostAsJsonAsync("/auth/login", new { email = AdminEmail, password = AdminPassword, recaptcha }));
            Assert.Equal("Captcha doğrulama hatası", reused["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task SyncLogin_OnlyForTheNextCmsUser()
        {
            // With no nextCmsUsername setting, sync-login is closed for everyone.
            _factory.Database(db => db.Settings.RemoveRange(db.Settings.Where(s => s.SET_Name == "nextCmsUsername")));
            var closed = await Json(await _factory.Client().PostAsJsonAsync("/auth/sync-login", new { email = AdminEmail, password = AdminPassword }));
            Assert.Equal("Sunucu girişi bu ortamda kapalı", closed["message"]!.GetValue<string>());

            _factory.Setting("nextCmsUsername", AdminEmail);
            // The email is sent in upper case and still matches the setting, so the comparison
            // ignores case.
            var response = await _factory.Client().PostAsJsonAsync("/auth/sync-login", new { email = AdminEmail.ToUpper(), password = AdminPassword });
            var body = await Json(response);
            Assert.True(body["success"]!.GetValue<bool>());
            Assert.NotNull(body["data"]!["token"]);
            // Sync-login gives only an access token, with no refreshYoken in the body and no
            // refresh cookie.
            Assert.Null(body["data"]!["refreshYoken"]);
            Assert.Null(RefreshCookie(response));

            // Any other email gets the generic failure message, which doesn't say whether the user
            // exists.
            var other = await Json(await _factory.Client().PostAsJsonAsync("/auth/sync-login", new { email = "other@dashboard.local", password = AdminPassword }));
            Assert.Equal("Giriş başarısız", other["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task SyncLogin_LocksIpAndEmailAfterFiveFailures()
        {
            _factory.Setting("nextCmsUsername", AdminEmail);
            // A random email that no user has, so this test's failures count against an address no
            // other test uses.
            var email = "probe-" + Guid.NewGuid().ToString("N") + "@dashboard.local";
            for (var i = 0; i < 5; i++)
            {
                var failed = await Json(await _factory.Client().PostAsJsonAsync("/auth/sync-login", new { email, password = "x" }));
                Assert.Equal("Giriş başarısız", failed["message"]!.GetValue<string>());
            }

            // The sixth try, from the same client address with the same email, gets the lockout
            // message instead of the plain failure.
            var locked = await Json(await _factory.Client().PostAsJsonAsync("/auth/sync-login", new { email, password = "x" }));
            Assert.Equal("Çok fazla başarısız deneme, daha sonra tekrar deneyin", locked["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task Me_AnswersTheTokensUserAndRefusesMissingOrForgedTokens()
        {
            var token = await _factory.Token();
            var me = await Json(await _factory.Client(token).GetAsync("/auth/me"));
            Assert.True(me["success"]!.GetValue<bool>());
            Assert.Equal(AdminEmail, me["data"]!["email"]!.GetValue<string>());

            Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.Client().GetAsync("/auth/me")).StatusCode);
            var parts = token.Split('.');
            // Reversing the signature characters keeps the header and payload intact, but the
            // signature no longer verifies, so the request gets 401.
            var forged = parts[0] + "." + parts[1] + "." + new string(parts[2].Reverse().ToArray());
            Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.Client(forged).GetAsync("/auth/me")).StatusCode);
        }

        [Fact]
        public async Task Refresh_RotatesTheCookieAndRefusesAUsedOne()
        {
            var refreshToken = RefreshCookie(await _factory.Login(AdminEmail, AdminPassword))!;

            var response = await _factory.Client().SendAsync(WithCookie("/auth/refresh", refreshToken));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The refresh answer puts accessToken at the top level, not under data as login does.
            var accessToken = (await Json(response))["accessToken"]!.GetValue<string>();
            var rotated = RefreshCookie(response);
            Assert.NotNull(rotated);
            Assert.NotEqual(refreshToken, rotated);
            Assert.Equal(HttpStatusCode.OK, (await _factory.Client(accessToken).GetAsync("/auth/me")).StatusCode);

            // The original token was rotated away, so presenting it again gets 401, as does a
            // request with no cookie at all.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.Client().SendAsync(WithCookie("/auth/refresh", refreshToken))).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.Client().PostAsync("/auth/refresh", null)).StatusCode);
        }

        [Fact]
        public async Task ChangePassword_OldPasswordStopsWorking()
        {
            var email = "editor-" + Guid.NewGuid().ToString("N") + "@dashboard.local";
            HashingHelper.CreatePasswordHash("Old123!", out var hash, out var salt);
            // The user is written straight to the database with a hash from HashingHelper, so the
            // password is known without a sign-up call.
            _factory.Database(db => db.Users.Add(new User { USR_Email = email, USR_PasswordHash = hash, USR_PasswordSalt = salt, USR_Status = true }));
            var client = _factory.Client(await _factory.Token(email, "Old123!"));

            // Change-password needs a fresh captcha token on each call, because the earlier token
            // was consumed.
            var wrongOld = await Json(await client.PostAsJsonAsync("/auth/change-password", new { oldPassword = "nope", newPassword = "New123!", recaptcha = await _factory.CaptchaToken() }));
            Assert.Equal("Mevcut şifre hatalı", wrongOld["message"]!.GetValue<string>());

            var response = await client.PostAsJsonAsync("/auth/change-password", new { oldPassword = "Old123!", newPassword = "New123!", recaptcha = await _factory.CaptchaToken() });
            Assert.True((await Json(response))["success"]!.GetValue<bool>());
            // A successful change hands out a new refresh cookie.
            Assert.NotNull(RefreshCookie(response));

            Assert.False((await Json(await _factory.Login(email, "Old123!")))["success"]!.GetValue<bool>());
            Assert.True((await Json(await _factory.Login(email, "New123!")))["success"]!.GetValue<bool>());
        }

        [Fact]
        public async Task Logout_DeletesTheCookieAndEndsTheRefreshToken()
        {
            var login = await _factory.Login(AdminEmail, AdminPassword);
            var refreshToken = RefreshCookie(login)!;
            var token = (await Json(login))["data"]!["token"]!.GetValue<string>();

            var request = WithCookie("/auth/logout", refreshToken);
            // Logout gets both the bearer token and the refresh cookie.
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            var response = await _factory.Client().SendAsync(request);
            Assert.True((await Json(response))["success"]!.GetValue<bool>());
            // The cookie is cleared by sending it empty with an expiry date in 1970.
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("refreshToken=;") && c.Contains("expires=Thu, 01 Jan 1970"));

            // The refresh token given at login no longer works after logout.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.Client().SendAsync(WithCookie("/auth/refresh", refreshToken))).StatusCode);
        }
    }
}
