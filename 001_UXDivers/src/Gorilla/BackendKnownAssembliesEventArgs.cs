/*
 * Event data that carries the supported assemblies and a callback that must be answered exactly
 * once. A second Respond throws InvalidOperationException.
 */
using System;

namespace UXDivers.Gorilla
{
	public class BackendKnownAssembliesEventArgs : EventArgs
	{
		bool _responseSent = false;
		readonly Action<GAssembly[], string[]> _respond;

		public BackendKnownAssembliesEventArgs(GAssemblySupport[] assemblies, Action<GAssembly[], string[]> respond)
		{
			Assemblies = assemblies;
			_respond = respond;
		}

		public GAssemblySupport[] Assemblies { get; private set; }

		public void Respond(GAssembly[] assemblies, string[] assembliesTypes)
		{
			// A quick check before locking, repeated inside the lock so that two concurrent
			// callers cannot both send a reply.
			if (_responseSent)
			{
				throw new InvalidOperationException("Known assembly response already sent.");
			}

			lock (this)
			{
				if (_responseSent)
				{
					throw new InvalidOperationException("Known assembly response already sent.");
				}

				_responseSent = true;
			}

			// The callback runs outside the lock, after the flag is set.
			_respond(assemblies, assembliesTypes);
		}
	}
}
