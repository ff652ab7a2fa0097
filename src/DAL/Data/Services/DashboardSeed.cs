using Dashboard.Backend.BLL.Security;
using Dashboard.Backend.BLL.Security.Hashing;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.DAL.Data.Services
{
    /// <summary>
    /// What a first start needs: one operation claim per "Permissions:NNN" policy in the
    /// controllers, the roles the code names, one admin user holding all of them, the component
    /// types, and the item component and main folder of multiple-file groups.
    /// </summary>
    public static class DashboardSeed
    {
        private static readonly int[] PermissionIds =
        {
            200, 201, 202, 204, 250, 251, 252, 253, 300, 400, 401, 402, 403, 404, 405, 406, 407,
            500, 501, 502, 503, 504, 550, 551, 552, 553, 554, 555, 600, 601, 602, 604, 605, 606, 607,
            700, 701, 702, 703, 800, 1000, 1001, 1002
        };

        /// <summary>The field kinds the code tells apart; custom_data (12) is the row template of a list.</summary>
        private static readonly (string Name, string Slug)[] ComponentTypes =
        {
            ("Metin", "text"), ("Görsel", "image"), ("Dosya", "file"), ("Sayı", "number"), ("Tarih", "date"),
            ("Açılır Liste", "dropdown"), ("Seçim Listesi", "checklist"), ("Sayfa", "page"), ("Sayfa Referansı", "page_ref_comp"),
            ("Program", "program"), ("Referans Bileşen", "ref_comp"), ("Özel Veri", "custom_data"), ("Çoklu Dosya Öğesi", "multiple_file_item"), ("Çoklu Dosya", "multiple_file")
        };

        public static void Seed(DashboardContext context, string adminEmail, string adminPassword)
        {
            if (context.Users.Any())
            {
                return;
            }

            context.ComponentTypes.AddRange(ComponentTypes.Select((t, i) => new ComponentType { CMT_ID = i + 1, CMT_Name = t.Name, CMT_Slug = t.Slug }));
            // The one item component that every multiple-file group's files are placed as.
            context.Components.Add(new Component { COM_Name = "Çoklu Dosya Öğesi", COM_Slug = "multiple_file_item", COM_TypeID = 13, COM_Status = 1, COM_CreateDate = DateTime.Now });
            // Folder 1 is the main folder of the multiple-file groups' page folders.
            context.FileTypes.Add(new FileType { FLT_ID = 1, FLT_Name = "Sayfa Dosyaları" });
            context.OperationClaims.AddRange(PermissionIds.Select(id => new OperationClaim { OC_ID = id, OC_Name = PermissionPolicyProvider.PolicyPrefix + id }));
            var roles = new[] { new Role { ROL_Name = "SystemAdmin" }, new Role { ROL_Name = "Admin" } };
            foreach (var role in roles)
            {
                role.RoleOperationClaims.AddRange(PermissionIds.Select(id => new RoleOperationClaim { ROC_OperationClaimID = id }));
            }

            HashingHelper.CreatePasswordHash(adminPassword, out var hash, out var salt);
            var admin = new User
            {
                USR_Email = adminEmail,
                USR_PasswordHash = hash,
                USR_PasswordSalt = salt,
                USR_Status = true,
                USR_Type = 2,
                USR_UsePublish = true
            };
            admin.UserRoles.AddRange(roles.Select(role => new UserRole { Role = role }));
            context.Users.Add(admin);
            context.SaveChanges();
        }
    }
}
