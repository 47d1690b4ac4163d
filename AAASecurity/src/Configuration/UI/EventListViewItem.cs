/*
 * Wraps one audit event as a list view row: the item key is the event id, the text is its date and
 * time, and the columns that follow hold localized type, importance, user name and info.
 */
using System;
using System.Windows.Forms;
using AAASecurity.Audit;
using ALVITIA.Common.Caption;

namespace AAASecurity.Configuration.UI
{
	/// <summary>
	/// Summary description for EventListViewItem.
	/// </summary>
	public class EventListViewItem : ListViewItem
	{
		private Audit.Audit.Event _event;
		public Audit.Audit.Event Event
		{
			get{ return _event; }
		}

		public EventListViewItem( Audit.Audit.Event auditEvent )
		{
			_event = auditEvent;
			// Name is the key that ListView item collections search by, so rows can be found by
			// event id.
			this.Name = _event.Id.ToString();
			this.Text = _event.DateTime.ToString();
			SubItems.Add( new LocalizedEnumConverter(typeof(Audit.Audit.Event.Type)).ConvertToString( _event.EvtType ) );
			SubItems.Add( new LocalizedEnumConverter(typeof(Audit.Audit.Event.Importance)).ConvertToString( _event.ImportanceLevel ) );
			SubItems.Add( _event.User.Name );
			SubItems.Add( _event.Info );
		}
	}
}
