using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation
{
	/// <summary>
	/// Defines the visible items of the Treeview of a user
	/// The selection can be changed accordingly
	/// </summary>
	public class UserDataDisplayTreeviewViewModel : DataDisplayTreeviewViewModel
	{
		/// <summary>
		/// Marks a user-defined entry, which allows renaming and unsynchronising, unlike the base
		/// class.
		/// </summary>
		public UserDataDisplayTreeviewViewModel(DataDisplayConfigData config_data, ILanguageSettings language_settings)
			: base(config_data, language_settings)
		{
		}

		public override bool IsSelected
		{
			get
			{
				return m_is_selected;
			}
			set
			{
				// Notifies on every set, even when the value does not change.
				m_is_selected = value;
				NotifyPropertyChanged("IsSelected");
			}
		}

		public override bool CanEditNameAndDescription
		{
			get
			{
				return true;
			}
		}

		public override bool CanUnSyncDiagrams
		{
			get
			{
				return true;
			}
		}
	}
}
