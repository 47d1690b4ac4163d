/*
 * Tests logging in with a password and with a card through the AAASecurity strategies, against a
 * reset security database. Each test creates its own user and gets unique card codes from NewName,
 * so codes never clash between tests. Auth info is always set with ModifyAuInfo before Login is
 * tried, and a new strategy instance is created for most calls.
 */
using System.Linq;
using AAASecurity;
using AAASecurity.Authentification;
using Xunit;
using static Belvinix.Tests.Security.SecurityDb;
using AuditLog = AAASecurity.Audit.Audit;

namespace Belvinix.Tests.Security
{
    [Collection("AAASecurity")]
    public class AuthentificationTests
    {
        public AuthentificationTests()
        {
            Reset();
        }

        [Theory]
        [InlineData("пароль", true)]
        [InlineData("Пароль", false)]
        [InlineData("", false)]
        public void PasswordLogin(string password, bool success)
        {
            var user = AddUser();
            PwdStrategy.CreateInstance().ModifyAuInfo(user, "пароль");

            // The comparison is case-sensitive and an empty password fails: only the exact stored
            // password logs in.
            Assert.Equal(success, PwdStrategy.CreateInstance().Login(ref user, password));
        }

        [Fact]
        public void BlockedUserIsRefusedAndTheAttemptAudited()
        {
            var user = AddUser();
            PwdStrategy.CreateInstance().ModifyAuInfo(user, "пароль");
            // Renaming to the same name with true is what blocks the user here; it runs as root.
            AsRoot(() => SecSubjectManager.Rename(user, user.Name, true));

            Assert.False(PwdStrategy.CreateInstance().Login(ref user, "пароль"));
            var id = user.Id;
            // The refused attempt must be written as a SecSystem event of Normal importance that
            // names this user.
            Assert.Contains(AuditLog.GetEvents(null, null, AuditLog.Event.Type.SecSystem, AuditLog.Event.Importance.Normal),
                e => e.User.Id == id && e.User.Name == user.Name);
        }

        [Fact]
        public void CardLogin()
        {
            var user = AddUser();
            var code = NewName("card");
            CardStrategy.CreateInstance().ModifyAuInfo(user, code);

            var strategy = CardStrategy.CreateInstance();
            Assert.Equal(user.Name, strategy.Login(code).Name);
            // A code with one extra character finds no user, and Login returns null.
            Assert.Null(strategy.Login(code + "0"));
        }

        /// <summary>Login through the strategy (Security.CardAuStrategy.Login with a user by ref) hands back the card's user.</summary>
        [Fact]
        public void CardLoginThroughTheStrategyGivesTheUser()
        {
            var owner = AddUser();
            var code = NewName("card");
            AAASecurity.Security.CardAuStrategy.ModifyAuInfo(owner, code);

            User user = null;
            // The user goes in as null, and Login fills it from the card code.
            Assert.True(AAASecurity.Security.CardAuStrategy.Login(ref user, code));
            Assert.Equal(owner.Name, user.Name);
        }

        [Fact]
        public void CardOfAnotherUserIsRefused()
        {
            var owner = AddUser();
            var code = NewName("card");
            CardStrategy.CreateInstance().ModifyAuInfo(owner, code);

            // A card code bound to one user cannot be given to another: the attempt throws
            // SecurityException, and the card still logs in its first owner.
            Assert.Throws<AAASecurity.Authorization.SecurityException>(() => CardStrategy.CreateInstance().ModifyAuInfo(AddUser(), code));
            Assert.Equal(owner.Name, CardStrategy.CreateInstance().Login(code).Name);
        }
    }
}
