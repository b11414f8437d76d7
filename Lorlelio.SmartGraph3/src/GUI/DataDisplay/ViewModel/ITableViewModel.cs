/*
 * Describes a disposable table view model built from sensor channels over a time window, exposing
 * the title, x range, rows, headers, tooltips, statistics rows and decimal places per column
 * index.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;
using Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{
    public interface ITableViewModel : IDisposable
    {      
        ITableConfigData ConfigData { get; }
        
        void ReBuildTable(IList<IGuiSensorChannel> sensor_channels, DateTime min_value, DateTime max_value);

        void ReBuildTable();

        string Title { get; }

        DateTime XMinValue { get; }

        DateTime XMaxValue { get; }

        List<SG3TableRow> Rows { get; }

        List<string> Headers { get; }

        List<string> Tooltips { get; }

        ushort GetSensorChannelDecimalPlaces(int index);
        
        List<StatisticsTableRow> StatisticsTable { get; }

        /// <summary>
        /// OnSliderMoved matches the SliderMoveEvent signature used by SliderMoved, so it can
        /// subscribe to another component's slider event.
        /// </summary>
        void OnSliderMoved(object sender, DateTime date_time);
        event SliderMoveEvent SliderMoved;

        bool ShowSlider { get; set; }
    }
}
