/*
 * Supplies the card-reading form for the card strategy. The method is virtual, so a subclass can
 * return a different form.
 */
using System.Windows;
using System.Windows.Forms;

using BLToolkit.Data.Linq;
using BLToolkit.Reflection;
using BLToolkit.DataAccess;
using BLToolkit.Data;

using AAASecurity.Authorization;
using AAASecurity.Configuration.UI;


namespace AAASecurity.Authentification
{
    public abstract partial class CardStrategy : AuStrategy
    {
        #region Virtuals

        public virtual ReadcardForm GetReadCard()
        {
            return new ReadcardForm();          
        }

        #endregion
    }
}
