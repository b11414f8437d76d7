using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;

namespace Lorlelio.SmartGraph3.GUI.Model
{
	/// <summary>
	/// Builds the data display view models from the saved layout (IGuiConfigData) and the devices
	/// of the data source, and applies the changes made to snapshots.
	/// </summary>
	public interface ISG3Factory
	{
		IGuiSensorChannel GetSensorChannel(Guid sensor_id);

		IList<IDataDisplayViewModel> CreateDataDisplays();

		void DeleteSnapShot(Guid data_display_id, Guid snapshot_id);

		void SnapshotChanged(Guid data_display_id, Guid snapshot_id);
	}
}
