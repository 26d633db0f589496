/*
 * Event data for a target update: the page about to be, or just, displayed.
 */
using System;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	public class TargetUpdatedEventArgs : EventArgs
	{
		public TargetUpdatedEventArgs(Page page)
		{
			Page = page;
		}

		public Page Page { get; private set; }
	}
}
