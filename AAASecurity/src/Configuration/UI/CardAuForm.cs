/*
 * Card login dialog. A reader types the card code into a masked box, and the login button passes
 * the code to CardStrategy.Login. User is set and the form closes with OK only when Login returns
 * a user. Otherwise the form shows the ArgumentException text or the incorrect-data message and
 * keeps focus on the box.
 */
using System;
using System.Windows.Forms;
using AAASecurity.Authentification;

namespace AAASecurity.Configuration.UI
{
	/// <summary>
	/// Окно входа по карте: считыватель вводит код карты в поле, как клавиатура.
	/// Закрывается с OK только для карты незаблокированного пользователя.
	/// </summary>
	public class CardAuForm : UserForm
	{
		private readonly CardStrategy _cardStrategy;
		private Label _cardLabel;
		private TextBox _cardBox;
		private Label _messageLabel;
		private Button _okButton;
		private Button _cancelButton;

		public CardAuForm(CardStrategy strategy, string appName)
			: base(strategy)
		{
			_cardStrategy = strategy;
			InitializeComponent();
			if (!string.IsNullOrEmpty(appName))
				Text = Text + ": " + appName;
		}

		private void InitializeComponent()
		{
			_cardLabel = new Label { Name = "cardLabel", Text = "Поднесите карту к считывателю", Location = new System.Drawing.Point(12, 12), AutoSize = true };
			_cardBox = new TextBox { Name = "cardBox", Location = new System.Drawing.Point(12, 35), Width = 278, PasswordChar = '*' };
			_messageLabel = new Label { Name = "messageLabel", Location = new System.Drawing.Point(12, 64), Size = new System.Drawing.Size(278, 20), ForeColor = System.Drawing.Color.Red };
			_okButton = new Button { Name = "okButton", Text = "Вход", Location = new System.Drawing.Point(134, 92) };
			_cancelButton = new Button { Name = "cancelButton", Text = "Отмена", Location = new System.Drawing.Point(215, 92), DialogResult = DialogResult.Cancel };
			_okButton.Click += OkClick;

			SuspendLayout();
			Controls.AddRange(new Control[] { _cardLabel, _cardBox, _messageLabel, _okButton, _cancelButton });
			AcceptButton = _okButton;
			CancelButton = _cancelButton;
			ClientSize = new System.Drawing.Size(302, 127);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ResumeLayout(false);
		}

		private void OkClick(object sender, EventArgs e)
		{
			User user;
			try
			{
				user = _cardStrategy.Login(_cardBox.Text);
			}
			catch (ArgumentException ex)
			{
				_messageLabel.Text = ex.Message;
				_cardBox.Focus();
				return;
			}
			// Cleared only after a completed lookup, so the next swipe starts in an empty box.
			// After an ArgumentException the typed text is left as it was.
			_cardBox.Clear();
			if (user == null)
			{
				_messageLabel.Text = Properties.Resources.IncorrectAuInfo;
				_cardBox.Focus();
				return;
			}
			User = user;
			DialogResult = DialogResult.OK;
		}
	}
}
