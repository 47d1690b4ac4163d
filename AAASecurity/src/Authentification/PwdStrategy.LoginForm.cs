/*
 * Supplies the login-and-password form for the password strategy, passing the strategy itself and
 * the application name.
 */
using System.Windows;

using BLToolkit.Data.Linq;
using BLToolkit.Reflection;
using BLToolkit.DataAccess;
using System.Windows.Forms;
using AAASecurity.Authorization;
using AAASecurity.Audit;
using AAASecurity.Configuration.UI;

namespace AAASecurity.Authentification
{
    partial class PwdStrategy
    {
        #region Virtuals

        public override UserForm GetUserForm(string appName)
        {
            return new LoginPasswordForm(this, appName);
        }
        #endregion
    }
}
