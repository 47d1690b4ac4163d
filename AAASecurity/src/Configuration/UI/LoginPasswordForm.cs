/*
 * Name-and-password login dialog. OkClick looks the user up by name, then hands that user and the
 * password to Strategy.Login, which may replace the user through its ref argument. An unknown name
 * leaves focus on the name box. A rejected password empties the password box for another try. Only
 * a successful login sets User and closes with OK.
 */
using System;
using System.Windows.Forms;
using AAASecurity.Authentification;

namespace AAASecurity.Configuration.UI
{
	/// <summary>
	/// Окно входа по имени пользователя и паролю. Закрывается с OK только при верном пароле;
	/// при неверном остается открытым и показывает сообщение.
	/// </summary>
	public class LoginPasswordForm : UserForm
	{
		private Label _nameLabel;
		private TextBox _nameBox;
		private Label _passwordLabel;
		private TextBox _passwordBox;
		private Label _messageLabel;
		private Button _okButton;
		private Button _cancelButton;

		public LoginPasswordForm(PwdStrategy strategy, string appName)
			: base(strategy)
		{
			InitializeComponent();
			if (!string.IsNullOrEmpty(appName))
				Text = Text + ": " + appName;
		}

		private void InitializeComponent()
		{
			_nameLabel = new Label { Name = "nameLabel", Text = "Пользователь", Location = new System.Drawing.Point(12, 15), AutoSize = true };
			_nameBox = new TextBox { Name = "nameBox", Location = new System.Drawing.Point(110, 12), Width = 180 };
			_passwordLabel = new Label { Name = "passwordLabel", Text = "Пароль", Location = new System.Drawing.Point(12, 44), AutoSize = true };
			_passwordBox = new TextBox { Name = "passwordBox", Location = new System.Drawing.Point(110, 41), Width = 180, PasswordChar = '*' };
			_messageLabel = new Label { Name = "messageLabel", Location = new System.Drawing.Point(12, 72), Size = new System.Drawing.Size(278, 20), ForeColor = System.Drawing.Color.Red };
			_okButton = new Button { Name = "okButton", Text = "Вход", Location = new System.Drawing.Point(134, 100) };
			_cancelButton = new Button { Name = "cancelButton", Text = "Отмена", Location = new System.Drawing.Point(215, 100), DialogResult = DialogResult.Cancel };
			_okButton.Click += OkClick;

			SuspendLayout();
			Controls.AddRange(new Control[] { _nameLabel, _nameBox, _passwordLabel, _passwordBox, _messageLabel, _okButton, _cancelButton });
			AcceptButton = _okButton;
			CancelButton = _cancelButton;
			ClientSize = new System.Drawing.Size(302, 135);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ResumeLayout(false);
		}

		private void OkClick(object sender, EventArgs e)
		{
			User user = SecSubjectManager.GetUserByName(_nameBox.Text);
			if (user == null)
			{
				_messageLabel.Text = Properties.Resources.IncorrectAuInfo;
				_nameBox.Focus();
				return;
			}
			if (!Strategy.Login(ref user, _passwordBox.Text))
			{
				_messageLabel.Text = Properties.Resources.IncorrectPassword;
				_passwordBox.Clear();
				_passwordBox.Focus();
				return;
			}
			User = user;
			DialogResult = DialogResult.OK;
		}
	}
}
