using System;
using System.Collections.Generic;
using System.Linq;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation
{
	/// <summary>
	/// The model of one diagram: its time axis, and one y axis per sensor type holding the curves.
	/// The y axes take their settings from the diagram config, which gains an axis config for a new
	/// sensor type.
	/// </summary>
	public class LineDiagramModel : IDisposable
	{
		private readonly DiagramConfigData m_config_data;

		public LineDiagramModel(DiagramConfigData config_data)
		{
			m_config_data = config_data;
			XAxis = new XAxisModel(config_data.DiagramId);
			foreach (YAxisConfigData axis_config in config_data.YAxesConfigDataList.Where(axis => axis.IsDummyYAxis))
				XAxis.Insert(new YAxisModel(axis_config));
		}

		public XAxisModel XAxis { get; private set; }

		public IEnumerable<LineDiagramCurveModel> CurveModels
		{
			get { return XAxis.YAxes.Values.SelectMany(axis => axis.CurveModels.Values).OfType<LineDiagramCurveModel>(); }
		}

		public void AddCurve(LineDiagramCurveModel curve_model)
		{
			string sensor_type = curve_model.SensorTypeDescription;
			IYAxisModel y_axis = XAxis.GetYAxis(sensor_type);
			if (y_axis == null)
			{
				YAxisConfigData axis_config = m_config_data.YAxesConfigDataList.FirstOrDefault(axis => !axis.IsDummyYAxis && axis.SensorTypeDescription == sensor_type);
				if (axis_config == null)
				{
					axis_config = new YAxisConfigData(sensor_type);
					m_config_data.YAxesConfigDataList.Add(axis_config);
				}
				y_axis = new YAxisModel(axis_config);
				XAxis.Insert(y_axis);
			}
			y_axis.Insert(curve_model);
		}

		/// <summary>
		/// Removes the curve and, with its last curve, the y axis and its config.
		/// </summary>
		public void RemoveCurve(Guid sensor_id)
		{
			foreach (IYAxisModel y_axis in XAxis.YAxes.Values.ToList())
			{
				ILineDiagramCurveModel curve_model = y_axis.GetCurveModel(sensor_id);
				if (curve_model == null)
					continue;
				y_axis.Remove(curve_model);
				curve_model.Dispose();
				if (y_axis.NumCurveModels == 0 && !y_axis.IsDummyYAxis)
				{
					XAxis.Remove(y_axis);
					m_config_data.YAxesConfigDataList.Remove(y_axis.ConfigData);
				}
			}
		}

		public LineDiagramCurveModel GetCurveModel(Guid sensor_id)
		{
			return CurveModels.FirstOrDefault(curve => curve.SensorId.Equals(sensor_id));
		}

		public void LoadData()
		{
			foreach (IYAxisModel y_axis in XAxis.YAxes.Values)
				y_axis.LoadData();
		}

		public void Dispose()
		{
			XAxis.Dispose();
		}
	}
}
