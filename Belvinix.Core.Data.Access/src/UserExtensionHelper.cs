/*
 * Gets the extension record of the signed-in user. When no user is signed in, or the user has no
 * stored record, it returns a new empty record instead.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Users;
using AAASecurity;
using AAASecurity.Authorization;

namespace Belvinix.Core.Data.Access
{
	public static class UserExtensionHelper
	{
		public static UserExtension Current
		{
			get
			{
				User user = AuthorizationManager.Instance.User;

				if (user == null)
				{
					return Stock.CreateInstance<UserExtension>();
				}
				else
				{
					var ext = UserExtensionAccessor.CreateInstance().SelectByKey(user.Id);
					return ext == null ? Stock.CreateInstance<UserExtension>() : ext;
				}
			}
		}

		/// <summary>
		/// A positive cash desk id on the current user's record overrides the argument: user desk 3
		/// with argument 7 gives 3, and user desk 0 gives 7. Each call loads the user's record
		/// again through Current.
		/// </summary>
		public static int GetCashDeskId(int cashDeskId)
		{
			var userCashDeskId = Current.CashDeskId;
			return userCashDeskId > 0 ? userCashDeskId : cashDeskId;
		}
	}
}
