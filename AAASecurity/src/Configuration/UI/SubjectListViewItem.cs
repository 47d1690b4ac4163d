/*
 * Builds a list view row for a security subject: the key is its id, the text its name, and a
 * second column labels embedded subjects, with the label's form chosen by whether the subject is a
 * User. Each Include method appends one column of semicolon-joined names and returns the item, so
 * calls chain and their order sets the column order.
 */
using System.Windows.Forms;
using AAASecurity.Authorization;

namespace AAASecurity.Configuration.UI
{
	/// <summary>
	/// Summary description for SubjectListViewItem.
	/// </summary>
	public class SubjectListViewItem : ListViewItem
	{
		private SecuritySubject _subj;

		public SecuritySubject SecSubject
		{
			get{ return _subj; }
		}
		public SubjectListViewItem(SecuritySubject subj)
		{
			_subj =subj;
			this.Name = subj.Id.ToString();
			this.Text = subj.Name;
			SubItems.Add(subj.IsEmbedded?(subj is User?"Встроенный": "Встроенная"):"");
		}

		public SubjectListViewItem IncludeUsers()
		{
			string users = "";
			foreach (User user in SecSubjectManager.GetGroupUsers(_subj))
			{
				// Names a and b give ";a;b", and Substring(1) then drops the leading separator to
				// give "a;b".
				users += ";" + user.Name;
			}
			// When there are no names, an empty column is still added, so later columns keep their place.
			if (users != "")
			{
				SubItems.Add( users.Substring(1));
			}
			else
			{
				SubItems.Add("");
			}
			return this;
		}

		public SubjectListViewItem IncludeGroups()
		{
			string groups = "";
			// The cast throws for a subject that is not a User, so call this only on user rows.
			foreach (SecuritySubject group in SecSubjectManager.GetUserGroups((User)_subj))
			{
				groups += ";" + group.Name;
			}
			if (groups != "")
			{
				SubItems.Add( groups.Substring(1));
			}
			else
			{
				SubItems.Add("");
			}
			return this;
		}

		public SubjectListViewItem IncludeObjects()
		{
			string objects = "";
			foreach (SecurityObject so in AuthorizationManager.GetPermittedObjects(_subj, false))
			{
				objects += ";" + so.Name;
			}
			if (objects != "")
			{
				SubItems.Add( objects.Substring(1));
			}
			else
			{
				SubItems.Add("");
			}
			return this;
		}
	}
}
