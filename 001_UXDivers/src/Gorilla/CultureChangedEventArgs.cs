/*
 * Event data for a change of the preview language: the culture name and whether it is the
 * default (neutral) language.
 */
using System;

namespace UXDivers.Gorilla
{
	public class CultureChangedEventArgs : EventArgs
	{
		public CultureChangedEventArgs(string culture, bool isDefault)
		{
			Culture = culture;
			IsDefault = isDefault;
		}

		public string Culture { get; private set; }
		public bool IsDefault { get; private set; }
	}
}
