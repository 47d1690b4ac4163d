/*
 * Lets a user or group be picked in one of two lists, which fills the name and blocked boxes and
 * sets _selected. Each button then makes one SecSubjectManager or authentication-strategy call
 * through Run. Run shows security, argument and duplicate-name errors in the message label. On
 * success it rebuilds both lists, which also clears _selected. Membership changes use the selected
 * row of each list rather than _selected.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using AAASecurity.Authentification;
using AAASecurity.Authorization;

namespace AAASecurity.Configuration.UI
{
	/// <summary>
	/// Управление пользователями и группами: добавление, переименование, блокировка, удаление,
	/// пароль (или карта) пользователя и состав групп. Все изменения идут через SecSubjectManager.
	/// </summary>
	public class UserManagerForm : Form
	{
		private ListView _usersList;
		private ListView _groupsList;
		private Label _nameLabel;
		private TextBox _nameBox;
		private CheckBox _blockedBox;
		private Label _passwordLabel;
		private TextBox _passwordBox;
		private Button _addUserButton;
		private Button _addGroupButton;
		private Button _saveButton;
		private Button _deleteButton;
		private Button _passwordButton;
		private Button _includeButton;
		private Button _excludeButton;
		private Button _closeButton;
		private Label _messageLabel;

		/// <summary>
		/// Пользователь или группа, выбранные последними в одном из списков.
		/// </summary>
		private SecuritySubject _selected;

		public UserManagerForm()
		{
			InitializeComponent();
			LoadSubjects();
		}

		private static ListView CreateList(string name, Point location, string membersColumn)
		{
			ListView list = new ListView
			{
				Name = name, Location = location, Size = new Size(300, 300), View = View.Details,
				FullRowSelect = true, HideSelection = false, MultiSelect = false
			};
			list.Columns.Add("Имя", 100);
			list.Columns.Add("", 70);
			list.Columns.Add(membersColumn, 125);
			return list;
		}

		private static Button CreateButton(string name, string text, int y)
		{
			return new Button { Name = name, Text = text, Location = new Point(640, y), Size = new Size(150, 23) };
		}

		private void InitializeComponent()
		{
			Label usersLabel = new Label { Text = "Пользователи", Location = new Point(12, 9), AutoSize = true };
			Label groupsLabel = new Label { Text = "Группы", Location = new Point(324, 9), AutoSize = true };
			_usersList = CreateList("usersList", new Point(12, 28), "Группы");
			_groupsList = CreateList("groupsList", new Point(324, 28), "Пользователи");
			_nameLabel = new Label { Text = "Имя", Location = new Point(12, 342), AutoSize = true };
			_nameBox = new TextBox { Name = "nameBox", Location = new Point(70, 339), Width = 180 };
			_blockedBox = new CheckBox { Name = "blockedBox", Text = "Заблокирован", Location = new Point(262, 338), AutoSize = true };
			_passwordLabel = new Label { Text = "Пароль", Location = new Point(12, 371), AutoSize = true };
			_passwordBox = new TextBox { Name = "passwordBox", Location = new Point(70, 368), Width = 180, PasswordChar = '*' };
			_messageLabel = new Label { Name = "messageLabel", Location = new Point(12, 400), Size = new Size(612, 20), ForeColor = Color.Red };
			_addUserButton = CreateButton("addUserButton", "Добавить пользователя", 28);
			_addGroupButton = CreateButton("addGroupButton", "Добавить группу", 57);
			_saveButton = CreateButton("saveButton", "Изменить", 86);
			_deleteButton = CreateButton("deleteButton", "Удалить", 115);
			_passwordButton = CreateButton("passwordButton", "Задать пароль", 144);
			_includeButton = CreateButton("includeButton", "Включить в группу", 185);
			_excludeButton = CreateButton("excludeButton", "Исключить из группы", 214);
			_closeButton = CreateButton("closeButton", "Закрыть", 395);
			_closeButton.DialogResult = DialogResult.Cancel;

			_usersList.SelectedIndexChanged += SubjectSelected;
			_groupsList.SelectedIndexChanged += SubjectSelected;
			_addUserButton.Click += delegate { Run(() => SecSubjectManager.AddUser(_nameBox.Text, false)); };
			_addGroupButton.Click += delegate { Run(() => SecSubjectManager.AddGroup(_nameBox.Text, false)); };
			_saveButton.Click += delegate { if (_selected != null) Run(() => SecSubjectManager.Rename(_selected, _nameBox.Text, _blockedBox.Checked)); };
			_deleteButton.Click += delegate { if (_selected != null) Run(() => SecSubjectManager.Delete(_selected)); };
			_passwordButton.Click += PasswordClick;
			_includeButton.Click += delegate { ChangeMembership(true); };
			_excludeButton.Click += delegate { ChangeMembership(false); };

			SuspendLayout();
			Controls.AddRange(new Control[]
				{
					usersLabel, groupsLabel, _usersList, _groupsList, _nameLabel, _nameBox, _blockedBox, _passwordLabel, _passwordBox,
					_messageLabel, _addUserButton, _addGroupButton, _saveButton, _deleteButton, _passwordButton, _includeButton,
					_excludeButton, _closeButton
				});
			CancelButton = _closeButton;
			ClientSize = new Size(802, 430);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Управление пользователями и группами";
			ResumeLayout(false);
		}

		private void LoadSubjects()
		{
			// Reset because the rows are recreated and the old selection no longer has a row.
			// Rename and delete do nothing until a new subject is picked.
			_selected = null;
			_usersList.BeginUpdate();
			_usersList.Items.Clear();
			foreach (User user in SecSubjectManager.GetUsers())
				_usersList.Items.Add(new SubjectListViewItem(user).IncludeGroups());
			_usersList.EndUpdate();
			_groupsList.BeginUpdate();
			_groupsList.Items.Clear();
			foreach (SecuritySubject group in SecSubjectManager.GetGroups())
				_groupsList.Items.Add(new SubjectListViewItem(group).IncludeUsers());
			_groupsList.EndUpdate();
		}

		private void SubjectSelected(object sender, EventArgs e)
		{
			ListView list = (ListView)sender;
			if (list.SelectedItems.Count == 0)
				return;
			// Whichever list fired last wins, so picking a group after a user makes rename and
			// delete act on the group.
			_selected = ((SubjectListViewItem)list.SelectedItems[0]).SecSubject;
			_nameBox.Text = _selected.Name;
			_blockedBox.Checked = _selected.Blocked;
		}

		/// <summary>
		/// Выполняет изменение и перечитывает списки; отказ в правах и неверное имя показываются в окне.
		/// </summary>
		private void Run(Action action)
		{
			try
			{
				action();
				_messageLabel.Text = "";
			}
			catch (Exception ex)
			{
				// Any other exception type is rethrown unchanged out of the click handler.
				if (!(ex is SecurityException || ex is ArgumentException || ex is DuplicateNameException))
					throw;
				_messageLabel.Text = ex.Message;
				// On failure the lists are not reloaded, so the selection and typed name stay for
				// correction.
				return;
			}
			LoadSubjects();
		}

		/// <summary>
		/// Задает пароль выбранного пользователя (пустой пароль — сброс), а при входе по картам — его карту.
		/// </summary>
		private void PasswordClick(object sender, EventArgs e)
		{
			User user = _selected as User;
			if (user == null)
				return;
			AuStrategy strategy = Security.AutentificationProvider;
			CardStrategy cardStrategy = strategy as CardStrategy;
			// With card login the password box is ignored. The code comes from a ReadcardForm
			// supplied by the strategy, and a cancelled dialog changes nothing.
			if (cardStrategy != null)
			{
				using (ReadcardForm readcard = cardStrategy.GetReadCard())
				{
					if (readcard.ShowDialog(this) == DialogResult.OK)
						Run(() => cardStrategy.ModifyAuInfo(user, readcard.CardCode));
				}
			}
			else if (_passwordBox.Text == "")
				Run(() => strategy.ResetAuInfo(user));
			else
				Run(() => strategy.ModifyAuInfo(user, _passwordBox.Text));
			// Cleared in every branch, including a cancelled card dialog or a failed change.
			_passwordBox.Clear();
		}

		private void ChangeMembership(bool include)
		{
			if (_usersList.SelectedItems.Count == 0 || _groupsList.SelectedItems.Count == 0)
				return;
			// The cast holds because LoadSubjects fills _usersList only from GetUsers.
			User user = (User)((SubjectListViewItem)_usersList.SelectedItems[0]).SecSubject;
			SecuritySubject group = ((SubjectListViewItem)_groupsList.SelectedItems[0]).SecSubject;
			if (include)
				Run(() => SecSubjectManager.AddUserToGroup(user, group));
			else
				Run(() => SecSubjectManager.RemoveUserFromGroup(user, group));
		}
	}
}
