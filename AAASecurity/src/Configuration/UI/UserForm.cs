/*
 * A form holding the user it works on, a flag for whether a fresh login is needed, and the
 * authentication strategy it was built with. Subclasses set User and NeedsRelogin through their
 * protected setters and read Strategy.
 */
using System.ComponentModel;
using System.Windows.Forms;
using AAASecurity.Authentification;
using ALVITIA.Common.Caption;

namespace AAASecurity.Configuration.UI
{
	/// <summary>
	/// Summary description for UserForm.
	/// </summary>
	public class UserForm : System.Windows.Forms.Form
	{
		#region Fields
		private User _user;
		private bool _relogin;
		private AuStrategy _authentificationStrategy;
		#endregion

		#region Properties
		public User User
		{
			get { return _user; }
			protected set { _user = value; }
		}
		public bool NeedsRelogin
		{
			get { return _relogin; }
			protected set { _relogin = value; }
		}

		protected AuStrategy Strategy
		{
			get { return _authentificationStrategy; }
			private set { _authentificationStrategy = value; }
		}
		#endregion

		#region Construct
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserForm));
			this.SuspendLayout();
			resources.ApplyResources(this, "$this");
			this.Name = "UserForm";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The parameterless constructor passes a null strategy, so Strategy can be null.
		/// </summary>
		public UserForm()
			: this( null)
		{
		}

		public UserForm(AuStrategy strategy)
		{
			Strategy = strategy;
			NeedsRelogin = false;
			InitializeComponent();
		}

		#endregion
	}
}
