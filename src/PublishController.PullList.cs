/*
 * Serves the publish package list to dashboard users who are allowed to publish, filtered by a
 * status code from the query string. The caller's user id comes from the request token, and the
 * user record must have the publish flag set before any packages are read. Each package is wrapped
 * in a PackModel and given its owner's email. All outcomes return a GenericResponse body, and a
 * failure carries only a message.
 */
using Entities.Dtos.PFile;
using Entities.Dtos.PMenu;
using Entities.Dtos.PPage;
using Entities.Dtos.PPcom;
using Entities.Dtos.PSetting;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish.PContainer;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO.Page;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using System.IO;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.Controllers
{
    public partial class PublishController : ControllerBase
    {
        #region list actions
        /// <summary>
        /// Besides the "Permissions:550" policy, the action enforces its own per-user publish flag
        /// below.
        /// </summary>
        [HttpGet("list")]
        [Authorize(Policy = "Permissions:550")]
        public async Task<GenericResponse<PublishList>> GetList([FromQuery] int status = 0)
        {
            // Early returns send this object with only message set, so callers should check
            // success rather than the HTTP status.
            GenericResponse<PublishList> response = new GenericResponse<PublishList>();
            PublishList publishlist = new PublishList
            {
                objects = new List<PackModel>()
            };
            try
            {
                // If the token yields no user, the request stops here before any user or package
                // lookup.
                var rUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!rUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var kullanici = _userService.GetById(rUser.data);
                // A user that is found but lacks USR_UsePublish is refused the same way as a user
                // that is not found.
                if (kullanici == null || !kullanici.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }

                // Status is passed through unchanged and defaults to 0 when the query omits it.
                var data = await _publishService.GetPackageListByStatusAsync(status);
                if (!data.Success)
                {
                    response.message = data.Message;
                    return response;
                }
                foreach (var package in data.Data)
                {
                    PackModel model = new PackModel(package);
                    // This makes one user lookup per package. For example, 20 packages cause 20
                    // GetById calls.
                    var uslResult = _userService.GetById(package.PACK_UserID);
                    // If the owner no longer resolves, the package is still listed without a
                    // username.
                    if (uslResult.Data!=null)
                    {
                       model.username = uslResult.Data.USR_Email;
                    }
                    publishlist.objects.Add(model);
                }
                // These are set only after every package is mapped, so an exception mid-loop
                // returns no partial list.
                publishlist.status = true;
                response.success = true;
                response.data = publishlist;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Publish/List");
                response.message = "Bir hata oluştu";
            }
            return response;
        }
        #endregion
    }
}
