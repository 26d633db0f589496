/*
 * Event data for a change of the player's overall visual status.
 */
using System;

namespace UXDivers.Gorilla
{
	public class PlayerStatusChangedEventArgs : EventArgs
	{
		public PlayerStatusChangedEventArgs(PlayerVisualStatus oldStatus, PlayerVisualStatus newStatus)
		{
			OldStatus = oldStatus;
			NewStatus = newStatus;
		}

		public PlayerVisualStatus OldStatus { get; private set; }
		public PlayerVisualStatus NewStatus { get; private set; }
	}
}
