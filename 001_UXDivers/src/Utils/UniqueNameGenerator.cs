/*
 * Hands out names that are not yet taken, either here or in an optional parent generator. The
 * parent is only consulted and is never written to.
 */
using System;
using System.Collections.Generic;

namespace UXDivers.Utils
{
	internal class UniqueNameGenerator
	{
		readonly HashSet<string> _knownNames;
		readonly UniqueNameGenerator _otherGenerator;

		public UniqueNameGenerator ()
		{
			_knownNames = new HashSet<string> ();
		}

		public UniqueNameGenerator (UniqueNameGenerator generator) : this ()
		{
			_otherGenerator = generator;
		}

		public bool Contains (string name)
		{
			return _knownNames.Contains (name) || (_otherGenerator != null && _otherGenerator.Contains (name));
		}

		/// <summary>
		/// Tries the name itself, then the name with 1, 2, and so on appended, and records the
		/// first free one; with "mapped" and "mapped1" taken it returns "mapped2".
		/// </summary>
		public string GetUnique (string name)
		{
			for (int i = 0; i < int.MaxValue; i++) {
				var candidate = i == 0 ? name : string.Format ("{0}{1}", name, i);
				if (!Contains (candidate)) {
					_knownNames.Add (candidate);
					return candidate;
				}
			}
			throw new InvalidOperationException ("Can't generate new name, maxValue reached");
		}

		public void Register (string name)
		{
			if (Contains (name)) {
				throw new ArgumentException (string.Format ("The variable name '{0}' is already in use.", name));
			}
			_knownNames.Add (name);
		}
	}
}
