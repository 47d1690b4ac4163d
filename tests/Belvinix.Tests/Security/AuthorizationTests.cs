using System;
using AAASecurity;
using AAASecurity.Authorization;
using AAASecurity.Configuration;
using Xunit;
using static Belvinix.Tests.Security.SecurityDb;
using AuditLog = AAASecurity.Audit.Audit;

namespace Belvinix.Tests.Security
{
    [Collection("AAASecurity")]
    public class AuthorizationTests
    {
        public AuthorizationTests()
        {
            Reset();
        }

        /// <summary>SetPermission runs the [Demand] aspect of the generated AuthorizationManagerImpl: the caller needs the right
        /// "Назначение прав"; an allowed change is audited.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SetPermissionIsDemanded(bool granted)
        {
            var admin = AddUser();
            var target = AddUser();
            var obj = AddObject();
            var so = SecurityObject.GetInstance(typeof(AuthorizationManager), "SetPermission", null);
            var setPermission = AsRoot(() => SecObjectManager.Add(so.Key, so.Name, so.Group));
            if (granted)
                AsRoot(() => AuthorizationManager.SetPermission(admin, setPermission, AuthorizationManager.Permission.Grant));
            AuthorizationManager.CreateInstance(admin);

            Action set = () => AuthorizationManager.SetPermission(target, obj, AuthorizationManager.Permission.Grant);

            if (granted)
            {
                set();
                Assert.True(AuthorizationManager.GetPermissions(target)[obj.Key]);
                Assert.Contains(AuditLog.GetEvents(null, null, AuditLog.Event.Type.SecSystem, AuditLog.Event.Importance.Normal),
                    e => e.User.Name == admin.Name && e.Info.Contains(target.Name));
            }
            else
            {
                Assert.Throws<SecurityException>(set);
                Assert.Empty(AuthorizationManager.GetPermissions(target));
            }
        }

        /// <summary>The security configuration of AAASecurity itself, seeded as the program does (Security.ExtractSelfSecurityInfo),
        /// lets the members of the embedded group "Администратор" assign rights.</summary>
        [Fact]
        public void SeededAdministratorsMayAssignRights()
        {
            SecExtract.LoadSelfConfiguration();
            var admin = AddUser();
            var target = AddUser();
            var obj = AddObject();
            AsRoot(() => SecSubjectManager.AddUserToGroup(admin, SecSubjectManager.GetSecSubjectByName("Администратор")));
            AuthorizationManager.CreateInstance(admin);

            AuthorizationManager.SetPermission(target, obj, AuthorizationManager.Permission.Grant);

            Assert.True(AuthorizationManager.GetPermissions(target)[obj.Key]);
        }

        [Theory]
        [InlineData(AuthorizationManager.Permission.Grant, true)]
        [InlineData(AuthorizationManager.Permission.Deny, false)]
        [InlineData(AuthorizationManager.Permission.Unspecified, false)]
        public void GroupPermissionIsInherited(AuthorizationManager.Permission permission, bool authorized)
        {
            var user = AddUser();
            var group = AsRoot(() => SecSubjectManager.AddGroup(NewName("group"), false));
            var obj = AddObject();
            AsRoot(() =>
            {
                SecSubjectManager.AddUserToGroup(user, group);
                AuthorizationManager.SetPermission(group, obj, AuthorizationManager.Permission.Grant);
                AuthorizationManager.SetPermission(group, obj, permission);
            });

            Assert.Equal(authorized, AuthorizationManager.CreateInstance(user).Authorize(obj));
        }
    }
}
