/*
 * Event data that carries a single text Message for a handler.
 */
using System;

namespace BetterProcess
{
	public class CommandEventArgs : EventArgs
	{
		public string Message
		{
			get;
			set;
		}
	}
}
