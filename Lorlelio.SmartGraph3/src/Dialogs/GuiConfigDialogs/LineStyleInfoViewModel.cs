/*
 * View model for a single line-style entry: it holds a dash style, a color with a matching brush,
 * a description and a background brush built from the diagram settings. It raises PropertyChanged
 * so that bindings refresh when the color or background is replaced. Equality and hashing depend
 * on the dash style alone, so collections treat entries with equal LineStyle as the same item.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;

namespace Lorlelio.SmartGraph3.Dialogs.GuiConfigDialogs
{
    public class LineStyleInfoViewModel : INotifyPropertyChanged
    {
        private Color m_line_color;
        private SolidColorBrush m_diagram_background_color;

        public LineStyleInfoViewModel(DashStyle style, Color color, string description, IDiagramSettings diagram_settings)
        {
            LineStyle = style;
            LineColor = color;
            Description = description;
            LineBrush = new SolidColorBrush(color);
            // The background color is read once here, so later changes in the settings reach this
            // object only if DiagramBackgroundColor is set again.
            DiagramBackgroundColor = new SolidColorBrush(diagram_settings.DiagramBackgroundColor);
        }

        public DashStyle LineStyle { get; set; }
        public DoubleCollection Dashes
        {
            // Dashes raises no notification of its own and reflects whatever LineStyle holds when
            // it is read.
            get { return LineStyle.Dashes; }
        }

        public Color LineColor
        {
            get { return m_line_color; }
            set
            {
                m_line_color = value;
                NotifyPropertyChanged("LineColor");
                // LineBrush is a plain auto-property, so this setter rebuilds it and raises its
                // change notification.
                LineBrush = new SolidColorBrush(value);
                NotifyPropertyChanged("LineBrush");
            }
        }

        public Brush LineBrush { get; set; }

        public string Description { get; set; }

        public SolidColorBrush DiagramBackgroundColor
        {
            get { return m_diagram_background_color; }
            set
            {
                m_diagram_background_color = value;
                NotifyPropertyChanged("DiagramBackgroundColor");
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// An exact type match is required, so an instance of a subclass never equals this one.
			if (obj.GetType() != typeof(LineStyleInfoViewModel))
			{
				return false;
			}
			return Equals((LineStyleInfoViewModel)obj);
        }

        public bool Equals(LineStyleInfoViewModel other)
        {
            if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// Color and description are ignored; only LineStyle is compared, through the static
			// object.Equals, which handles nulls.
			return Equals(other.LineStyle, this.LineStyle);
        }
        public override int GetHashCode()
        {
            // A null LineStyle hashes to 0, consistent with Equals treating two null styles as
            // equal.
            if (this.LineStyle == null)
			{
				return 0;
			}
			return this.LineStyle.GetHashCode();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String property_name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property_name));
            }
        }
    }
}
