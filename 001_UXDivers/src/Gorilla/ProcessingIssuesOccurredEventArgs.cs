/*
 * Event data for issues found while processing a payload: the new errors and warnings, and
 * whether the issue lists should be refreshed as a whole.
 */
using System;

namespace UXDivers.Gorilla
{
	public class ProcessingIssuesOccurredEventArgs : EventArgs
	{
		public ProcessingIssuesOccurredEventArgs(Issue[] newErrors, Issue[] newWarnings, bool fullRefresh)
		{
			NewErrors = newErrors;
			NewWarnings = newWarnings;
			FullRefresh = fullRefresh;
		}

		public Issue[] NewErrors { get; private set; }
		public Issue[] NewWarnings { get; private set; }
		public bool FullRefresh { get; private set; }
	}
}
