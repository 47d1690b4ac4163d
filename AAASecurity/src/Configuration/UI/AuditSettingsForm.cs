/*
 * Fills two checked lists with one row per value of the audit event Type and Importance enums,
 * pre-checked from the masks given to the constructor. After the dialog closes, EventTypes and
 * EventImportances fold the checked rows back into masks. This works because the rows are added in
 * the same order as the cached arrays, so a checked index maps straight back to its enum value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ALVITIA.Common.Caption;

namespace AAASecurity.Configuration.UI
{
	/// <summary>
	/// Настройка аудита: какие типы и важности событий сохраняются в журнал.
	/// </summary>
	public class AuditSettingsForm : Form
	{
		private CheckedListBox _typesList;
		private CheckedListBox _importancesList;
		private Button _okButton;
		private Button _cancelButton;

		/// <summary>
		/// Read once so that row i of _typesList is always _types[i]. The getters depend on this
		/// order.
		/// </summary>
		private readonly Array _types = Enum.GetValues(typeof(Audit.Audit.Event.Type));
		private readonly Array _importances = Enum.GetValues(typeof(Audit.Audit.Event.Importance));

		public AuditSettingsForm(Audit.Audit.Event.Type types, Audit.Audit.Event.Importance importances)
		{
			InitializeComponent();
			foreach (Audit.Audit.Event.Type type in _types)
				_typesList.Items.Add(LocalizedEnumConverter.EnumToString(type), (types & type) != 0);
			foreach (Audit.Audit.Event.Importance importance in _importances)
				_importancesList.Items.Add(LocalizedEnumConverter.EnumToString(importance), (importances & importance) != 0);
		}

		/// <summary>
		/// Отмеченные типы сохраняемых событий.
		/// </summary>
		public Audit.Audit.Event.Type EventTypes
		{
			get
			{
				// Starts with no bits set. If nothing is checked, the result stays 0.
				Audit.Audit.Event.Type types = 0;
				foreach (int i in _typesList.CheckedIndices)
					types |= (Audit.Audit.Event.Type)_types.GetValue(i);
				return types;
			}
		}

		/// <summary>
		/// Отмеченные важности сохраняемых событий.
		/// </summary>
		public Audit.Audit.Event.Importance EventImportances
		{
			get
			{
				Audit.Audit.Event.Importance importances = 0;
				foreach (int i in _importancesList.CheckedIndices)
					importances |= (Audit.Audit.Event.Importance)_importances.GetValue(i);
				return importances;
			}
		}

		private void InitializeComponent()
		{
			Label typesLabel = new Label { Text = "Типы событий", Location = new Point(12, 9), AutoSize = true };
			Label importancesLabel = new Label { Text = "Важность событий", Location = new Point(200, 9), AutoSize = true };
			_typesList = new CheckedListBox { Name = "typesList", Location = new Point(12, 28), Size = new Size(176, 110), CheckOnClick = true };
			_importancesList = new CheckedListBox { Name = "importancesList", Location = new Point(200, 28), Size = new Size(176, 110), CheckOnClick = true };
			_okButton = new Button { Name = "okButton", Text = "OK", Location = new Point(220, 150), DialogResult = DialogResult.OK };
			_cancelButton = new Button { Name = "cancelButton", Text = "Отмена", Location = new Point(301, 150), DialogResult = DialogResult.Cancel };

			SuspendLayout();
			Controls.AddRange(new Control[] { typesLabel, importancesLabel, _typesList, _importancesList, _okButton, _cancelButton });
			AcceptButton = _okButton;
			CancelButton = _cancelButton;
			ClientSize = new Size(388, 185);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Настройка аудита";
			ResumeLayout(false);
		}
	}
}
