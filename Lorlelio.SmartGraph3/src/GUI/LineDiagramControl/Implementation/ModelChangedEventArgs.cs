using System;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation
{
	/// <summary>
	/// Tells which element (y axis or curve model, by identifier) was added to or removed from a
	/// diagram model.
	/// </summary>
	public class ModelChangedEventArgs : EventArgs
	{
		public ModelChangedEventArgs(object identifier, bool added)
		{
			Identifier = identifier;
			Added = added;
		}

		public object Identifier { get; private set; }

		public bool Added { get; private set; }
	}
}
