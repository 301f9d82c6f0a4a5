/*
 * Event data for an RSS reader error; it holds one settable message string.
 */
using System;

namespace AlvoNo.Rss
{
	public class RssReaderErrorEventArgs : EventArgs
	{
		private string message;

		public string Message
		{
			get { return message; }
			set { message = value; }
		}
	}
}
