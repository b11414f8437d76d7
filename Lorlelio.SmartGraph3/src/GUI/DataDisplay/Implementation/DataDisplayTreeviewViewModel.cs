using System;
using System.ComponentModel;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation
{
	/// <summary>
	/// An entry of the list of data displays; selecting it shows the display. A device's own
	/// display can neither be renamed nor have its diagrams unsynchronized.
	/// </summary>
	public abstract class DataDisplayTreeviewViewModel : INotifyPropertyChanged
	{
		protected bool m_is_selected;

		protected DataDisplayTreeviewViewModel(DataDisplayConfigData config_data, ILanguageSettings language_settings)
		{
			ConfigData = config_data;
		}

		public DataDisplayConfigData ConfigData { get; private set; }

		public string Name { get { return ConfigData.Name; } }

		public virtual bool IsSelected
		{
			get { return m_is_selected; }
			set
			{
				if (m_is_selected == value)
					return;
				m_is_selected = value;
				NotifyPropertyChanged("IsSelected");
			}
		}

		public virtual bool CanEditNameAndDescription { get { return false; } }

		public virtual bool CanUnSyncDiagrams { get { return false; } }

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string property_name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property_name));
		}
	}

	/// <summary>
	/// The list entry of a device's own data display.
	/// </summary>
	public class DeviceDataDisplayTreeviewViewModel : DataDisplayTreeviewViewModel
	{
		public DeviceDataDisplayTreeviewViewModel(DataDisplayConfigData config_data, ILanguageSettings language_settings)
			: base(config_data, language_settings)
		{
		}
	}
}
