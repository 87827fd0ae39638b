/*
 * Holds the id, title and time of one calendar event for the month view.
 */
using System;

namespace DocSharer.Web.Entity
{
	public class EventInfo
	{
		public int Id;
		public string Title = "";
		public DateTime Date = DateTime.Now;
	}
	
}
