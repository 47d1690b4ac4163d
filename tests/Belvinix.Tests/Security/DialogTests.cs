/*
 * Drives the AAASecurity forms in process: each test finds controls by name, fills them, clicks a
 * button and then checks the form's DialogResult, User or message label, or the database.
 * Privileged setup runs inside AsRoot. AuthorizationManager.CreateInstance then switches the
 * acting user before the form is built. The shared collection keeps these tests sequential because
 * they change static authorization state.
 */
using System.Linq;
using System.Windows.Forms;
using AAASecurity;
using AAASecurity.Authentification;
using AAASecurity.Authorization;
using AAASecurity.Configuration;
using AAASecurity.Configuration.UI;
using Xunit;
using static Belvinix.Tests.Security.SecurityDb;
using AuditLog = AAASecurity.Audit.Audit;

namespace Belvinix.Tests.Security
{
    /// <summary>The dialogs of AAASecurity driven through their controls (shown modeless under Xvfb).</summary>
    [Collection("AAASecurity")]
    public class DialogTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so Reset runs before each one and clears
        /// the instance and root flag left by the previous test.
        /// </summary>
        public DialogTests()
        {
            Reset();
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // The search includes nested containers, and Single throws if the name is missing or
            // appears twice, so a renamed control fails the test at once.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static void Click(Form form, string button)
        {
            Find<Button>(form, button).PerformClick();
            // Processes pending window messages so that work triggered by the click has finished
            // before the caller asserts.
            Application.DoEvents();
        }

        /// <summary>The login dialog checks the password itself: a wrong one keeps it open with the message.</summary>
        [Theory]
        [InlineData("пароль", true)]
        [InlineData("другой", false)]
        public void PasswordDialogAcceptsOnlyTheRightPassword(string password, bool accepted)
        {
            var user = AddUser();
            // The password is stored through one strategy instance while the form gets a fresh
            // one, so the check must read the stored information rather than instance state.
            PwdStrategy.CreateInstance().ModifyAuInfo(user, "пароль");
            using (var form = new LoginPasswordForm(PwdStrategy.CreateInstance(), "Тесты"))
            {
                form.Show();
                Find<TextBox>(form, "nameBox").Text = user.Name;
                Find<TextBox>(form, "passwordBox").Text = password;
                Click(form, "okButton");

                // On a wrong password the test expects DialogResult to stay None, meaning the
                // dialog was not closed.
                Assert.Equal(accepted ? DialogResult.OK : DialogResult.None, form.DialogResult);
                Assert.Equal(accepted ? user.Name : null, form.User?.Name);
                Assert.Equal(accepted ? "" : "Неверный пароль", Find<Label>(form, "messageLabel").Text);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CardDialogAcceptsOnlyAGivenCard(bool given)
        {
            var user = AddUser();
            var code = NewName("card");
            CardStrategy.CreateInstance().ModifyAuInfo(user, code);
            using (var form = new CardAuForm(CardStrategy.CreateInstance(), "Тесты"))
            {
                form.Show();
                // Appending "0" to the unique stored code gives a code that was never registered
                // for anyone.
                Find<TextBox>(form, "cardBox").Text = given ? code : code + "0";
                Click(form, "okButton");

                Assert.Equal(given ? DialogResult.OK : DialogResult.None, form.DialogResult);
                Assert.Equal(given ? user.Name : null, form.User?.Name);
            }
        }

        /// <summary>An administrator adds a user and a group and puts the user in the group; all of it is in the database.</summary>
        [Fact]
        public void UserManagerAddsUserToGroup()
        {
            SecExtract.LoadSelfConfiguration();
            var admin = AddUser();
            // The admin is made a member of the administrators group as root;
            // CreateInstance(admin) then lets the form act as that admin without root.
            AsRoot(() => SecSubjectManager.AddUserToGroup(admin, SecSubjectManager.GetSecSubjectByName("Администратор")));
            AuthorizationManager.CreateInstance(admin);
            string userName = NewName("user"), groupName = NewName("group");
            using (var form = new UserManagerForm())
            {
                form.Show();
                var name = Find<TextBox>(form, "nameBox");
                name.Text = userName;
                Click(form, "addUserButton");
                name.Text = groupName;
                Click(form, "addGroupButton");
                // List items are keyed by the subject Id as a string, so the new user is looked up
                // in the database to find its row.
                Find<ListView>(form, "usersList").Items.Find(SecSubjectManager.GetUserByName(userName).Id.ToString(), false).Single().Selected = true;
                Find<ListView>(form, "groupsList").Items.Find(SecSubjectManager.GetSecSubjectByName(groupName).Id.ToString(), false).Single().Selected = true;
                Click(form, "includeButton");

                Assert.Equal("", Find<Label>(form, "messageLabel").Text);
            }
            // Checked after the form is disposed, so this reads the persisted membership.
            Assert.Equal(new[] { groupName }, SecSubjectManager.GetUserGroups(SecSubjectManager.GetUserByName(userName)).Select(g => g.Name));
        }

        /// <summary>A right granted in the permission editor by an administrator is then allowed to its subject.</summary>
        [Fact]
        public void PermissionGrantedInEditorIsAllowed()
        {
            SecExtract.LoadSelfConfiguration();
            var admin = AddUser();
            AsRoot(() => SecSubjectManager.AddUserToGroup(admin, SecSubjectManager.GetSecSubjectByName("Администратор")));
            var target = AddUser();
            var objName = NewName("Объект ");
            var obj = AsRoot(() => SecObjectManager.Add(NewName("Tests.Object."), objName, "Тесты"));
            AuthorizationManager.CreateInstance(admin);
            using (var form = new SubjectObjectForm())
            {
                form.Show();
                Find<ListView>(form, "subjectsList").Items.Find(target.Id.ToString(), false).Single().Selected = true;
                // Lets the selection change fill the permission grid before it is read.
                Application.DoEvents();
                GridItem root = Find<PropertyGrid>(form, "permissionsGrid").SelectedGridItem;
                // SelectedGridItem can be any item, so the loop climbs to the root to reach all
                // categories.
                while (root.Parent != null)
                    root = root.Parent;
                var category = root.GridItems.Cast<GridItem>().Single(c => c.Label == "Тесты");
                // The category label matches the third argument passed to SecObjectManager.Add
                // above.
                category.GridItems.Cast<GridItem>().Single(i => i.Label == objName).PropertyDescriptor.SetValue(null, AuthorizationManager.Permission.Grant);
                Click(form, "saveButton");
            }

            AuthorizationManager.CreateInstance(target);
            // Passes only if Demand does not throw for the target user.
            AuthorizationManager.Instance.Demand(obj);
        }

        [Fact]
        public void AuditSettingsDialogReturnsTheCheckedFlags()
        {
            // The form is never shown; the test reads the flags straight from the checked lists.
            // Starting from User|Error and High, unchecking item 0 is expected to leave Error, and
            // checking item 0 is expected to add Low.
            using (var form = new AuditSettingsForm(AuditLog.Event.Type.User | AuditLog.Event.Type.Error, AuditLog.Event.Importance.High))
            {
                Find<CheckedListBox>(form, "typesList").SetItemChecked(0, false);
                Find<CheckedListBox>(form, "importancesList").SetItemChecked(0, true);

                Assert.Equal(AuditLog.Event.Type.Error, form.EventTypes);
                Assert.Equal(AuditLog.Event.Importance.Low | AuditLog.Event.Importance.High, form.EventImportances);
            }
        }
    }
}
