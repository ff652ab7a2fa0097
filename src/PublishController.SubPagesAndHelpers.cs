/*
 * Publishes all subpages of a page, and holds the helpers that the controller's other publish
 * actions share. If the caller lacks publish permission, the attempt is logged and admin users get
 * an email built from an HTML template instead. Otherwise each subpage is synced, then its
 * top-level components, and every outcome goes into one keyed result. Remote replies arrive as raw
 * strings and pass through ParseSyncResult, which turns empty or non-JSON replies into a failed
 * SyncResult naming the target. When sibling sync is on in configuration, ApplySiblingSync
 * forwards a locally successful package to each listed sibling server and marks the result failed
 * if any sibling rejects it.
 */
using System;
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Request.Publish.PContainer;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using static Dashboard.Backend.DAL.Enums.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Text;
using Dashboard.Backend.BLL.Helpers;
using Entities.Dtos.PFile;
using Entities.Dtos.PMenu;

namespace Dashboard.Backend.Controllers;

public partial class PublishController : ControllerBase
{
    /// <summary>
    /// Syncs each page GetSubPageList returns for parent id, plus each page's parent components,
    /// and aggregates the outcomes. For a user without publish permission the response is the admin
    /// notification's result, so it has status true when the email was sent.
    /// </summary>
    [Authorize]
    [HttpGet("syncallsubpage")]
    public async Task<SyncResult<dynamic>> SyncAllSubPage(int id = 0, string note = "")
    {
        SyncResult<dynamic> result = new SyncResult<dynamic>() { status = false };

        // The caller is identified by the token's "email" claim. ReadJwtToken only decodes the
        // token, and First throws when the claim is missing.
        string prevUserToken = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
        JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
        string mail = handler.ReadJwtToken(prevUserToken).Claims.First(claim => claim.Type == "email").Value;
        User user = _userService.GetByMail(mail);

        if (!user.USR_UsePublish) //publish izni yok ise onay göndermemiz gerekli.
        {
            // The refused attempt is logged as an error with the caller's IP before admins are
            // notified.
            var remoteIpAddress = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
            _logService.AddLog(user.USR_ID.ToString(), "PAG_PAGE", "PUBLISH", id, false, LogType.Error, remoteIpAddress, data: new { message = "Yayın izni yok" });
            result = await SendAdminNotificationForPublish(id, user, PublishType.SubPages, note);
            return result;
        }
        else
        {
            // Keys are "PageID:{page}" for pages and "P:{page}:PCOM:{pcom}-{name}" for components.
            // For example, page 12 with component 5 named Header gives "PageID:12" and
            // "P:12:PCOM:5-Header". Add throws if the same key comes up twice.
            var publishResults = new Dictionary<string, SyncResult<dynamic>>();
            var subPagesResult = _pageService.GetSubPageList(parentId: id);
            if (subPagesResult.Success)
            {
                foreach (Page item in subPagesResult.Data)
                {
                    var syncResult = await SyncPage(item.PAG_ID);
                    publishResults.Add($"PageID:{item.PAG_ID}", syncResult);

                    // Components are published only after their page synced successfully. A failed
                    // page adds just its own entry.
                    if (syncResult.status)
                    {
                        //sayfa içerisindeki bileşenleri yayınlama kısmı
                        var pcomsResult = _pageComponentService.GetPageParentPcoms(item.PAG_ID);
                        if (pcomsResult.Success)
                        {
                            foreach (PageComponent pcom in pcomsResult.Data)
                            {
                                var syncResult_pcom = await SyncPcom(pcom.PCOM_ID);
                                publishResults.Add($"P:{item.PAG_ID}:PCOM:{pcom.PCOM_ID}-{pcom.PCOM_Name}", syncResult_pcom);
                            }
                        }
                    }
                }
            }
            else
            {
                // If the subpage list cannot be loaded, the method returns at once with status
                // false, the service message and no data.
                result.error = subPagesResult.Message;
                return result;
            }

            result.data = publishResults;
            // Status is true only when every entry succeeded, so an empty subpage list also yields
            // true with an empty error. The error joins the error of every entry, not only failed
            // ones, so "" and "timeout" give ",timeout".
            result.status = !publishResults.Any(t => t.Value.status == false);
            result.error = !result.status ? string.Join(",", publishResults?.Select(t => t.Value.error)) : "";


            return result;
        }
    }

    /// <summary>
    /// Reads the SMTP values from the settings list on each call, and the username setting also
    /// serves as the sender address. The send is synchronous, and any failure is rethrown to the
    /// caller.
    /// </summary>
    [NonAction]
    private async Task SendMail(string email, string title, string body)
    {
        var settings = await _settingService.GetList();

        try
        {
            var smtpSetting = settings.Data.FirstOrDefault(t => t.SET_Name == "smtp_server");
            var portSetting = settings.Data.FirstOrDefault(t => t.SET_Name == "smtp_port");
            var sslSetting = settings.Data.FirstOrDefault(t => t.SET_Name == "smtp_ssl");
            var mailSetting = settings.Data.FirstOrDefault(t => t.SET_Name == "smtp_username");
            var passSetting = settings.Data.FirstOrDefault(t => t.SET_Name == "smtp_password");

            using MailMessage mMailMessage = new MailMessage(mailSetting.SET_Value, email);
            mMailMessage.IsBodyHtml = true;
            mMailMessage.Body = body;
            mMailMessage.Subject = title;
            using SmtpClient mSmtpClient = new SmtpClient(smtpSetting.SET_Value);

            try
            {
                // A missing or non-numeric port setting falls back to 587.
                mSmtpClient.Port = Int32.Parse(portSetting.SET_Value);
            }
            catch (Exception e)
            {
                mSmtpClient.Port = 587;
            }

            // The SSL setting alone is read null-tolerantly. A missing server, username or
            // password setting throws, and the outer catch rethrows that.
            mSmtpClient.EnableSsl = Dashboard.Backend.BLL.Helpers.MailHelper.IsSslEnabled(sslSetting?.SET_Value);
            NetworkCredential mAuthenticationInfo = new NetworkCredential(mailSetting.SET_Value, passSetting.SET_Value);
            mSmtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
            mSmtpClient.UseDefaultCredentials = false;
            mSmtpClient.Credentials = mAuthenticationInfo;
            mSmtpClient.Send(mMailMessage);
        }
        catch (Exception exp)
        {
            throw exp;
        }
    }

    /// <summary>
    /// Holds the token inside a login reply.
    /// </summary>
    public class ResponseData
    {
        public string Token { get; set; }
    }

    public class LoginResponse
    {
        public bool Status { get; set; }
        public ResponseData Data { get; set; }
    }

    /// <summary>
    /// The shared envelope for every sync outcome. Remote replies are deserialized straight into
    /// this shape by ParseSyncResult.
    /// </summary>
    public class SyncResult<T> where T : class
    {
        public bool status { get; set; }
        public string? error { get; set; }
        public T? data { get; set; }
    }

    /// <summary>
    /// Returns status false with an error naming the path when the file is missing or empty. Data
    /// is then the empty string. The file content is decoded as UTF-8.
    /// </summary>
    [NonAction]
    private static SyncResult<string> ReadFile(string path = "")
    {
        SyncResult<string> result = new SyncResult<string>();
        string json = "";
        if (System.IO.File.Exists(path))
        {
            byte[] encodedText = System.IO.File.ReadAllBytes(path);
            json = Encoding.UTF8.GetString(encodedText);
        }

        result.status = !string.IsNullOrEmpty(json);
        result.error = result.status ? "" : "İlgili dosya okunamadı:" + path;
        result.data = json;
        return result;
    }

    /// <summary>
    /// Passes through to the injected sync client and returns the raw reply body, which callers
    /// feed to ParseSyncResult.
    /// </summary>
    [NonAction]
    private string HttpPostClient(string serviceUrl, dynamic request, string userToken, string username = "", string password = "", string prevCMSServer = "")
    {
        return _publishSyncClient.Post(serviceUrl, request, userToken, username, password, prevCMSServer);
    }

    [NonAction]
    private SyncResult<dynamic> PostFilePackage(string targetServer, FileModel file)
    {
        string normalizedTarget = targetServer.TrimEnd('/');
        var result = ParseSyncResult(HttpPostClient(normalizedTarget + "/publish/syncfile", file, "", "", "", normalizedTarget), normalizedTarget);

        if (!result.status)
        {
            // On failure the error is extended with this server's FilePublishMode, or "tanımsız
            // (Download)" when unset, so the receiver's message also shows the sender's mode.
            string sourceMode = string.IsNullOrWhiteSpace(_baseConfig.FilePublishMode) ? "tanımsız (Download)" : _baseConfig.FilePublishMode;
            result.error = result.error + $" [Gönderen sunucu FilePublishMode: {sourceMode}]";
            _logger.LogError("PostFilePackage: dosya paketi gönderilemedi. FileId: {FileId}, Link: {Link}, Hedef: {Target}, FilePublishMode: {Mode}, Hata: {Error}", file.id, file.link, normalizedTarget, sourceMode, result.error);
        }

        return result;
    }

    /// <summary>
    /// Only a case-insensitive match of "true" enables it: "TRUE" does, while "1" or "yes" do not.
    /// </summary>
    private bool SiblingSyncEnabled => string.Equals(_baseConfig.SiblingSyncEnabled, "true", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Has three outcomes. An empty reply is a failure, parseable JSON is returned as is, and
    /// anything else is a generic failure naming the target.
    /// </summary>
    [NonAction]
    private static SyncResult<dynamic> ParseSyncResult(string raw, string target)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return new SyncResult<dynamic> { status = false, error = "Hedef sunucudan (" + target + ") yanıt alınamadı. Sunucu kapalı olabilir ya da yayın kullanıcısıyla oturum açılamamış olabilir." };
        }

        try
        {
            var parsed = JsonConvert.DeserializeObject<SyncResult<dynamic>>(raw);
            if (parsed != null)
            {
                // A rejection with no reason gets a message naming the target, so callers always
                // have text to show.
                if (!parsed.status && string.IsNullOrWhiteSpace(parsed.error))
                {
                    parsed.error = "Hedef sunucu (" + target + ") işlemi reddetti ancak sebep belirtmedi.";
                }
                return parsed;
            }
        }
        catch (JsonException)
        {
        }

        // Reached when the reply is malformed JSON, such as an HTML error page, or deserializes to
        // null, as the literal "null" does.
        return new SyncResult<dynamic> { status = false, error = "Hedef sunucu (" + target + ") beklenmeyen bir yanıt döndü; yetki/oturum hatası veya sunucu hatası olabilir." };
    }

    [NonAction]
    private string SyncToSiblings(string path, dynamic model, string contentLabel, object contentId)
    {
        var siblings = (_baseConfig.SiblingServers ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => s.TrimEnd('/'))
            .Where(s => s.Length > 0)
            .ToList();
        // An empty list counts as a failure: the returned message makes ApplySiblingSync mark the
        // result failed.
        if (siblings.Count == 0)
        {
            _logger.LogWarning("Kardeş sunucu senkronizasyonu açık ama BaseConfig:SiblingServers boş. {Label} Id: {Id}", contentLabel, contentId);
            return contentLabel + " yayınlandı ancak kardeş sunucu listesi (SiblingServers) boş olduğu için diğer sunuculara iletilemedi.";
        }

        var errors = new List<string>();
        foreach (var site in siblings)
        {
            // Each sibling is posted in its own try and in sequence, so one unreachable server
            // does not stop the rest.
            try
            {
                var siblingResult = ParseSyncResult(HttpPostClient(site + path, model, null, "", "", site), site);
                if (!siblingResult.status)
                {
                    errors.Add(site + ": " + siblingResult.error);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Kardeş sunucuya iletilemedi. {Label} Id: {Id}, Sunucu: {Site}", contentLabel, contentId, site);
                // GetBaseException gives the innermost message, which usually names the actual
                // network error.
                errors.Add(site + ": " + ex.GetBaseException().Message);
            }
        }

        if (errors.Count == 0)
        {
            return null;
        }

        _logger.LogError("Kardeş sunucu senkronizasyonu kısmen başarısız. {Label} Id: {Id}, Hatalar: {Errors}", contentLabel, contentId, string.Join(" | ", errors));
        // The message counts failures against all siblings, for example 1/3, and joins their
        // details with " | ".
        return contentLabel + $" ana sunucuda yayınlandı ancak {errors.Count}/{siblings.Count} kardeş sunucuda başarısız oldu. Paketi tekrar onaylayarak yeniden deneyebilirsiniz. Detay: " + string.Join(" | ", errors);
    }

    /// <summary>
    /// Changes result in place, and only for a publish package that succeeded locally while sibling
    /// sync is enabled. markForwarded runs before forwarding, whatever the sibling outcome.
    /// </summary>
    [NonAction]
    private void ApplySiblingSync(SyncResult<dynamic> result, bool isPublishPackage, Action markForwarded, string path, dynamic model, string contentLabel, object contentId)
    {
        if (!isPublishPackage || !result.status || !SiblingSyncEnabled)
        {
            return;
        }

        markForwarded();
        string siblingError = SyncToSiblings(path, model, contentLabel, contentId);
        if (siblingError != null)
        {
            // A sibling failure flips the status even though the local publish has already been
            // applied.
            result.status = false;
            result.error = siblingError;
        }
    }

    [NonAction]
    private string HttpGetClient(string serviceUrl, string userToken, string username = "", string password = "")
    {
        // Basic auth is set first, and a non-blank userToken then replaces it with a bearer
        // header, so the bearer wins when both are given. The call blocks on Result.
        using var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted");

        if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
        {
            var authToken = System.Text.ASCIIEncoding.ASCII.GetBytes(username + ":" + password);
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(authToken));
        }

        if (!string.IsNullOrWhiteSpace(userToken))
        {
            client.DefaultRequestHeaders.Authorization = AuthHeaderHelper.Bearer(userToken);
        }

        client.BaseAddress = new Uri(serviceUrl);
        var response = client.GetAsync(serviceUrl).Result;
        return response.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Emails a publish-approval request to admin users. It starts as a failure with a generic
    /// error and stays that way when the template cannot be read.
    /// </summary>
    [NonAction]
    private async Task<SyncResult<dynamic>> SendAdminNotificationForPublish(int id, User user, PublishType pt, string note)
    {
        SyncResult<dynamic> result = new SyncResult<dynamic>() { status = false, error = "Genel hata oluştu" };
        // The first claim GetList returns is taken as the admin claim. Recipients are users
        // holding it whose email contains '@'.
        var adminClaim = _operationClaimService.GetList().Data.FirstOrDefault();
        var adminClaimUserIds = _userOperationClaimRepository.GetList(t => t.UOC_OperationClaimID == adminClaim.OC_ID).Select(s => s.UOC_UserID);
        var adminUsers = _userService.GetList(null).Where(t => t.USR_Email.Contains('@') && adminClaimUserIds.Any(a => a == t.USR_ID)).Select(e => e.USR_Email).ToList();
        string adminEmails = "";

        if (!adminUsers.Any())
        {
            result.error = "Admin hesaplarına erişilemedi!";
            return result;
        }

        // The addresses are joined with commas into the single To value that SendMail passes to
        // MailMessage.
        adminEmails = string.Join(",", adminUsers);
        string path = _baseConfig.MailTempPath;
        // A path ending in a backslash is concatenated directly, for example "C:\mail\" becomes
        // "C:\mail\page_publish\index.html". Other paths go through Path.Combine.
        if (path.EndsWith("\\"))
        {
            path = path + "page_publish\\index.html";
        }
        else
        {
            path = Path.Combine(path, "page_publish", "index.html");
        }

        SyncResult<string> template = ReadFile(path);
        if (template.status)
        {
            string baseurl = _baseConfig.BaseUrl;
            // One trailing slash is dropped so the links below do not contain a double slash.
            if (baseurl.EndsWith("/"))
            {
                baseurl = baseurl.Substring(0, (baseurl.Length - 1));
            }

            string body = template.data;
            // Values inserted into the HTML body are HTML-encoded.
            body = body.Replace("{username}", WebUtility.HtmlEncode(user.USR_Email));
            body = body.Replace("{note}", WebUtility.HtmlEncode(note));

            // Each case fills {title} and {link}. If the entity is not found, or the type matches
            // no case, the placeholders stay literal in the mail.
            switch (pt)
            {
                case PublishType.Page:
                {
                    Page page = _pageService.GetById(id).Data;

                    if (page != null)
                    {
                        body = body.Replace("{title}", WebUtility.HtmlEncode(page.PAG_Title) + " sayfa");
                        // A root page has no parent, so the link points to list 0. Menus below
                        // fall back to 1.
                        body = body.Replace("{link}", $"{baseurl}/page_list/{page.PAG_ParentID ?? 0}");
                    }

                    break;
                }
                case PublishType.PageComponent:
                {
                    PageComponent pcom = _pageComponentService.GetById(id).Data;

                    if (pcom != null)
                    {
                        body = body.Replace("{title}", WebUtility.HtmlEncode(pcom.Page.PAG_Title + " -> " + pcom.PCOM_Name) + " sayfa bileşen");
                        body = body.Replace("{link}", $"{baseurl}/page_list_edit/{pcom.PCOM_PageID}");
                    }

                    break;
                }
                case PublishType.Menu:
                {
                    Menu menu = _menuService.GetById(id).Data;

                    if (menu != null)
                    {
                        body = body.Replace("{title}", WebUtility.HtmlEncode(menu.MNU_Title) + " menü");
                        body = body.Replace("{link}", $"{baseurl}/menu_list/{menu.MNU_ParentID ?? 1}");
                    }

                    break;
                }
                case PublishType.Setting:
                {
                    var settingResult = await _settingService.GetById(id);

                    if (settingResult?.Data != null)
                    {
                        body = body.Replace("{title}", WebUtility.HtmlEncode(settingResult.Data.SET_Name) + " ayar");
                        body = body.Replace("{link}", baseurl + "/setting_list");
                    }

                    break;
                }
                case PublishType.File:
                {
                    Dashboard.Backend.DAL.Entity.File file = _fileService.GetById(id).Data;

                    if (file != null)
                    {
                        body = body.Replace("{title}", WebUtility.HtmlEncode(file.FL_Name) + " dosya");
                        body = body.Replace("{link}", baseurl + "/file_list");
                    }

                    break;
                }
                case PublishType.SubPages:
                {
                    Page page = _pageService.GetById(id).Data;

                    if (page != null)
                    {
                        // The literal "içeriği" is removed from the template before {title} is
                        // filled.
                        body = body.Replace("içeriği", "");
                        body = body.Replace("{title}", WebUtility.HtmlEncode(page.PAG_Title) + " sayfasının tüm alt sayfaları");
                        body = body.Replace("{link}", $"{baseurl}/page_list/{page.PAG_ParentID ?? 0}");
                    }

                    break;
                }
                case PublishType.PageBackup:
                {
                    Page page = _pageService.GetById(id).Data;

                    if (page != null)
                    {
                        body = body.Replace("içeriği", "");
                        body = body.Replace("{title}", WebUtility.HtmlEncode(page.PAG_Title) + " içerği yayından geri alınması için");
                        body = body.Replace("{link}", $"{baseurl}/page_list/{page.PAG_ParentID ?? 0}");
                    }

                    break;
                }
            }

            try
            {
                // On success status becomes true while error carries the notice, so callers see a
                // non-empty error on a successful result.
                await SendMail(adminEmails, "Onay bekleyen içerik", body);
                result.status = true;
                result.error = "İçerik Adminlere bildirildi!";
            }
            catch (Exception exp)
            {
                // The failure message includes the recipient list and the exception message.
                result.error = "Admin bildirimi yapılamadı! " + adminEmails + " -> " + exp.Message;
            }
        }

        return result;
    }
}
