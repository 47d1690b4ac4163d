/*
 * Lists groups, then users. Selecting one loads its permission on every security object into a
 * property grid through PermissionView items wrapped in a PermissionDescriptor. GetPermissions
 * returns an object-key to bool map, and objects missing from it are shown as Unspecified. Save
 * writes only the views marked dirty, then reloads from storage so the grid shows what was
 * actually stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AAASecurity.Authorization;

namespace AAASecurity.Configuration.UI
{
	/// <summary>
	/// Назначение прав: слева пользователи и группы, справа права выбранного на все защищаемые объекты
	/// (по группам объектов). Измененные права записываются через AuthorizationManager.SetPermission.
	/// </summary>
	public class SubjectObjectForm : Form
	{
		private ListView _subjectsList;
		private PropertyGrid _permissionsGrid;
		private Button _saveButton;
		private Button _closeButton;
		private Label _messageLabel;

		private List<PermissionView> _permissions = new List<PermissionView>();

		public SubjectObjectForm()
		{
			InitializeComponent();
			foreach (SecuritySubject group in SecSubjectManager.GetGroups())
				_subjectsList.Items.Add(new SubjectListViewItem(group) { Group = _subjectsList.Groups[0] });
			foreach (User user in SecSubjectManager.GetUsers())
				_subjectsList.Items.Add(new SubjectListViewItem(user) { Group = _subjectsList.Groups[1] });
		}

		private void InitializeComponent()
		{
			_subjectsList = new ListView
			{
				Name = "subjectsList", Location = new Point(12, 12), Size = new Size(250, 380), View = View.Details,
				FullRowSelect = true, HideSelection = false, MultiSelect = false
			};
			_subjectsList.Columns.Add("Имя", 150);
			_subjectsList.Columns.Add("", 80);
			_subjectsList.Groups.Add("groups", "Группы");
			_subjectsList.Groups.Add("users", "Пользователи");
			_permissionsGrid = new PropertyGrid
			{
				Name = "permissionsGrid", Location = new Point(274, 12), Size = new Size(500, 380), ToolbarVisible = false
			};
			_messageLabel = new Label { Name = "messageLabel", Location = new Point(12, 402), Size = new Size(590, 20), ForeColor = Color.Red };
			_saveButton = new Button { Name = "saveButton", Text = "Сохранить", Location = new Point(608, 399) };
			_closeButton = new Button { Name = "closeButton", Text = "Закрыть", Location = new Point(699, 399), DialogResult = DialogResult.Cancel };

			_subjectsList.SelectedIndexChanged += SubjectSelected;
			_saveButton.Click += SaveClick;

			SuspendLayout();
			Controls.AddRange(new Control[] { _subjectsList, _permissionsGrid, _messageLabel, _saveButton, _closeButton });
			CancelButton = _closeButton;
			ClientSize = new Size(786, 434);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Назначение прав";
			ResumeLayout(false);
		}

		private void SubjectSelected(object sender, EventArgs e)
		{
			if (_subjectsList.SelectedItems.Count == 0)
				return;
			// Clears an error left over from an earlier save.
			_messageLabel.Text = "";
			LoadPermissions(((SubjectListViewItem)_subjectsList.SelectedItems[0]).SecSubject);
		}

		private void LoadPermissions(SecuritySubject subject)
		{
			IDictionary<string, bool> granted = AuthorizationManager.GetPermissions(subject);
			_permissions = new List<PermissionView>();
			foreach (SecurityObject so in SecObjectManager.GetSecObjects())
			{
				bool access;
				// A missing key gives Unspecified, true gives Grant and false gives Deny.
				AuthorizationManager.Permission permission = !granted.TryGetValue(so.Key, out access)
					? AuthorizationManager.Permission.Unspecified
					: access ? AuthorizationManager.Permission.Grant : AuthorizationManager.Permission.Deny;
				_permissions.Add(new PermissionView(so, subject, permission));
			}
			_permissionsGrid.SelectedObject = new PermissionDescriptor(_permissions);
		}

		private void SaveClick(object sender, EventArgs e)
		{
			if (_subjectsList.SelectedItems.Count == 0)
				return;
			try
			{
				foreach (PermissionView view in _permissions)
					if (view.IsDirty)
						AuthorizationManager.SetPermission(view.Subject, view.Object, view.State);
			}
			catch (SecurityException ex)
			{
				_messageLabel.Text = ex.Message;
			}
			// Runs even after a SecurityException, so views written before the failure show their
			// stored state and the rest fall back to storage.
			LoadPermissions(((SubjectListViewItem)_subjectsList.SelectedItems[0]).SecSubject);
		}
	}
}
