/*
 * Tests AAASecurity permission checks: who may assign rights, and how a group's permission reaches
 * its members. Rights are set up as root, then AuthorizationManager.CreateInstance(user) is
 * called. The tests rely on this making that user the caller of the static calls that follow, so
 * it must come after setup and before the checked call. Each test resets the data and adds its own
 * users, groups and secured objects.
 */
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
            // Builds the secured object for the SetPermission method of AuthorizationManager and
            // registers it, so a right to call that method can be granted.
            var so = SecurityObject.GetInstance(typeof(AuthorizationManager), "SetPermission", null);
            var setPermission = AsRoot(() => SecObjectManager.Add(so.Key, so.Name, so.Group));
            // Only in the granted case does admin receive Grant on that method.
            if (granted)
                AsRoot(() => AuthorizationManager.SetPermission(admin, setPermission, AuthorizationManager.Permission.Grant));
            AuthorizationManager.CreateInstance(admin);

            Action set = () => AuthorizationManager.SetPermission(target, obj, AuthorizationManager.Permission.Grant);

            if (granted)
            {
                set();
                // The target now holds Grant on obj. The audit names admin as the user, with the
                // target's name in the info.
                Assert.True(AuthorizationManager.GetPermissions(target)[obj.Key]);
                Assert.Contains(AuditLog.GetEvents(null, null, AuditLog.Event.Type.SecSystem, AuditLog.Event.Importance.Normal),
                    e => e.User.Name == admin.Name && e.Info.Contains(target.Name));
            }
            else
            {
                Assert.Throws<SecurityException>(set);
                // A refused call changes nothing: the target has no permissions at all.
                Assert.Empty(AuthorizationManager.GetPermissions(target));
            }
        }

        /// <summary>The security configuration of AAASecurity itself, seeded as the program does (Security.ExtractSelfSecurityInfo),
        /// lets the members of the embedded group "Администратор" assign rights.</summary>
        [Fact]
        public void SeededAdministratorsMayAssignRights()
        {
            // Loaded before the users are added, so the group exists when admin is put into it.
            SecExtract.LoadSelfConfiguration();
            var admin = AddUser();
            var target = AddUser();
            var obj = AddObject();
            AsRoot(() => SecSubjectManager.AddUserToGroup(admin, SecSubjectManager.GetSecSubjectByName("Администратор")));
            AuthorizationManager.CreateInstance(admin);

            // Admin has no right of his own here; membership in the seeded group is what lets this
            // call succeed.
            AuthorizationManager.SetPermission(target, obj, AuthorizationManager.Permission.Grant);

            Assert.True(AuthorizationManager.GetPermissions(target)[obj.Key]);
        }

        /// <summary>A group's grant is inherited by its member unless the member's own permission is set: his own Deny wins
        /// over it; cleared again (not set), the group's permission applies.</summary>
        [Theory]
        [InlineData(AuthorizationManager.Permission.Grant, AuthorizationManager.Permission.Unspecified, true)]
        [InlineData(AuthorizationManager.Permission.Deny, AuthorizationManager.Permission.Unspecified, false)]
        [InlineData(AuthorizationManager.Permission.Unspecified, AuthorizationManager.Permission.Unspecified, false)]
        [InlineData(AuthorizationManager.Permission.Grant, AuthorizationManager.Permission.Deny, false)]
        public void GroupPermissionIsInherited(AuthorizationManager.Permission permission, AuthorizationManager.Permission own,
            bool authorized)
        {
            var user = AddUser();
            var group = AsRoot(() => SecSubjectManager.AddGroup(NewName("group"), false));
            var obj = AddObject();
            // The group is first given Grant and then the tested value, and the user first Deny
            // and then his own tested value. Each setting therefore overwrites an earlier one, and
            // Unspecified clears it. Row four shows a group Grant losing to the user's own Deny.
            // In the first three rows the user's own value is cleared, so the group decides, and a
            // cleared group permission grants nothing.
            AsRoot(() =>
            {
                SecSubjectManager.AddUserToGroup(user, group);
                AuthorizationManager.SetPermission(group, obj, AuthorizationManager.Permission.Grant);
                AuthorizationManager.SetPermission(group, obj, permission);
                AuthorizationManager.SetPermission(user, obj, AuthorizationManager.Permission.Deny);
                AuthorizationManager.SetPermission(user, obj, own);
            });

            // Authorize is checked as the user himself, with no root rights.
            Assert.Equal(authorized, AuthorizationManager.CreateInstance(user).Authorize(obj));
        }
    }
}
