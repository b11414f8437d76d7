/*
 * Keeps a working copy of a snapshot's name for an edit dialog, raising PropertyChanged on each
 * set so bound controls refresh. The constructor copies the name from the config object and sizes
 * the view; edits reach the config object only when GetChangedAttributes runs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.Helper;

namespace Lorlelio.SmartGraph3.Dialogs.GuiConfigDialogs
{
	class DlgEditSnapshotViewModel : INotifyPropertyChanged
	{
		private string m_snapshot_name;

		public DlgEditSnapshotViewModel(SnapShotConfigData config_data, DlgEditSnapshot dlg_view)
		{
			m_snapshot_name = config_data.Name;
			ViewSizer.SizeView(dlg_view);
		}

		public string SnapshotName
		{
			get { return m_snapshot_name; }
			set 
			{
				m_snapshot_name = value;
				NotifyPropertyChanged("SnapshotName");
			}
		}

		/// <summary>
		/// Overwrites the config object's name with the current edited value, even if unchanged.
		/// </summary>
		public void GetChangedAttributes(SnapShotConfigData config_data)
		{
			config_data.Name = SnapshotName;
		}
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String property_name)
		{
			// The event is null while nothing is subscribed, so this check avoids a
			// NullReferenceException.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property_name));
			} 
		}
	
	}
}
