/*
 * Declares a delegate shape, a sender plus EventArgs, for update notifications.
 */
using System;

namespace Agent.DL
{
	public delegate void UpdateEventHandler(object sender, EventArgs e);
}
