/*
 * Ties a sensor channel, its saved curve settings and its line-diagram curve model together as one
 * bindable curve. Every getter reads from the config, while the setters take different routes.
 * ShowCurve writes the config itself and then tells the curve model to redraw, whereas alarm
 * limits, colour and line style are handed to the curve model. Each setter ends by raising
 * PropertyChanged for its property.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;
using Lorlelio.SmartGraph3.GUI.Model;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation
{
	/// <summary>
	/// A curve of a diagram: the sensor channel, its saved appearance and its line-diagram model.
	/// Changes of the appearance go to the config and are redrawn through the curve model.
	/// </summary>
	public class CurveViewModel : INotifyPropertyChanged
	{
		public CurveViewModel(IGuiSensorChannel sensor_channel, CurveConfigData config_data, LineDiagramCurveModel curve_model)
		{
			SensorChannel = sensor_channel;
			ConfigData = config_data;
			CurveModel = curve_model;
		}

		public IGuiSensorChannel SensorChannel { get; private set; }

		public CurveConfigData ConfigData { get; private set; }

		public LineDiagramCurveModel CurveModel { get; private set; }

		/// <summary>
		/// The shown name comes from the channel, not from the curve's config.
		/// </summary>
		public string Name { get { return SensorChannel.Name; } }

		public bool ShowCurve
		{
			get { return ConfigData.ShowCurve; }
			set
			{
				ConfigData.ShowCurve = value;
				// Redraw follows the config change, so the curve model sees the new value.
				CurveModel.RaiseVisualConfigChanged();
				NotifyPropertyChanged("ShowCurve");
			}
		}

		public bool ShowAlarmLimits
		{
			get { return ConfigData.ShowAlarmLimits; }
			set { CurveModel.SetShowAlarmLimits(value); NotifyPropertyChanged("ShowAlarmLimits"); }
		}

		public Color LineColor
		{
			get { return ConfigData.LineColor; }
			set { CurveModel.LineColor = value; NotifyPropertyChanged("LineColor"); }
		}

		public DashStyle LineStyle
		{
			get { return ConfigData.LineStyle; }
			set { CurveModel.LineStyle = value; NotifyPropertyChanged("LineStyle"); }
		}

		public override string ToString()
		{
			return Name;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String property_name)
		{
			// Without subscribers PropertyChanged is null, and raising it would throw.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property_name));
		}
	}
}
