/*
 * Wraps a User as both the principal and its identity so that it can sit on
 * Thread.CurrentPrincipal. SetCurrent installs one marked as authenticated, and the static readers
 * return false or null when another principal type is current.
 */
using System.Security.Principal;

namespace AAASecurity.Authorization.Declarative
{
	/// <summary>
	/// Description of SecurityPrincipal.
	/// </summary>
	public sealed class AAASecurityPrincipal : IPrincipal, IIdentity
	{
		#region Constants

		private const string _authenticationType = "AAASecurity.Authentification";

		#endregion

		#region Fields

		private User		_user;
		private bool 		_isAuthentificated;

		#endregion

		#region Properties

		public IIdentity Identity
		{
			get { return this; }
		}

		/// <summary>
		/// Exact, case-sensitive comparison against the user's group names; the first match returns
		/// true.
		/// </summary>
		public bool IsInRole(string role)
		{
			foreach (SecuritySubject group in _user.Groups)
				if (group.Name == role)
					return true;

			return false;
		}

		public string AuthenticationType
		{
			get { return _authenticationType; }
		}

		public bool IsAuthenticated
		{
			get { return _isAuthentificated; }
			// Settable only inside the assembly, so a new instance stays unauthenticated until
			// SetCurrent sets it.
			internal set { _isAuthentificated = value; }
		}

		public string Name
		{
			get { return _user.Name; }
		}

		#endregion

		#region Constructor

		internal AAASecurityPrincipal(User user)
		{
			_user = user;
		}

		public User User
		{
			get { return _user; }
		}

        #endregion

        #region Methods

        public static void SetCurrent(User user)
        {
            System.Threading.Thread.CurrentPrincipal = new AAASecurityPrincipal(user) { IsAuthenticated = true };
        }

        public static bool IsCurrentAuthenticated()
        {
            AAASecurityPrincipal ccaPrincipal = System.Threading.Thread.CurrentPrincipal as AAASecurityPrincipal;
            if (ccaPrincipal == null)
                return false;
            else
                return ccaPrincipal.IsAuthenticated;
        }

        public static AAASecurityPrincipal GetCurrent()
        {
            // Returns null rather than throwing when the current principal is of another type.
            return (System.Threading.Thread.CurrentPrincipal as AAASecurityPrincipal);
        }
        #endregion
    }
}
