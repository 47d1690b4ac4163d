/*
 * Modal dialog whose masked box receives a card code typed by a reader. OK or Enter closes it, and
 * the caller then reads CardCode, which is the box text exactly as entered.
 */
using System.Windows.Forms;

namespace AAASecurity.Configuration.UI
{
	/// <summary>
	/// Окно чтения карты: считыватель вводит код карты в поле, как клавиатура.
	/// </summary>
	public class ReadcardForm : Form
	{
		private Label _cardLabel;
		private TextBox _cardBox;
		private Button _okButton;
		private Button _cancelButton;

		public ReadcardForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Код считанной карты.
		/// </summary>
		public string CardCode
		{
			get { return _cardBox.Text; }
		}

		private void InitializeComponent()
		{
			_cardLabel = new Label { Name = "cardLabel", Text = "Поднесите карту к считывателю", Location = new System.Drawing.Point(12, 12), AutoSize = true };
			_cardBox = new TextBox { Name = "cardBox", Location = new System.Drawing.Point(12, 35), Width = 278, PasswordChar = '*' };
			_okButton = new Button { Name = "okButton", Text = "OK", Location = new System.Drawing.Point(134, 70), DialogResult = DialogResult.OK };
			_cancelButton = new Button { Name = "cancelButton", Text = "Отмена", Location = new System.Drawing.Point(215, 70), DialogResult = DialogResult.Cancel };

			SuspendLayout();
			Controls.AddRange(new Control[] { _cardLabel, _cardBox, _okButton, _cancelButton });
			AcceptButton = _okButton;
			CancelButton = _cancelButton;
			ClientSize = new System.Drawing.Size(302, 105);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Чтение карты";
			ResumeLayout(false);
		}
	}
}
