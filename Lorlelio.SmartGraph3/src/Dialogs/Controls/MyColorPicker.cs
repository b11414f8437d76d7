/*
 * Keeps three sliders and the SelectedColor dependency property in step both ways: a new colour
 * moves the sliders, and a moved slider builds a new colour from all three. The m_updating flag
 * stops the slider handler while the colour moves the sliders. The hex text box binds two-way
 * straight to SelectedColor, so typing a value also reaches the sliders through the change
 * callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	/// <summary>
	/// Picks a colour with three sliders (red, green, blue) or its hex value; SelectedColor binds
	/// two-way. The converters in Converters.cs draw the preview box.
	/// </summary>
	public class MyColorPicker : UserControl
	{
		/// <summary>
		/// These static values are shared by all pickers and read in the constructor, so changing
		/// them affects only pickers created afterwards.
		/// </summary>
		public static bool KeepPreviewColor = false;
		public static double BoxWidth = 100.0;
		public static double BoxHeight = 24.0;

		public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
			"SelectedColor", typeof(Color), typeof(MyColorPicker),
			new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

		private readonly Slider[] m_sliders = new Slider[3];
		private bool m_updating;

		public MyColorPicker()
		{
			StackPanel panel = new StackPanel();
			for (int index = 0; index < 3; index++)
			{
				m_sliders[index] = new Slider { Minimum = 0, Maximum = 255, Width = BoxWidth * 2 };
				m_sliders[index].ValueChanged += OnSliderValueChanged;
				panel.Children.Add(m_sliders[index]);
			}
			Rectangle preview = new Rectangle { Width = BoxWidth, Height = BoxHeight, Stroke = Brushes.Gray, HorizontalAlignment = HorizontalAlignment.Left };
			preview.SetBinding(Shape.FillProperty, new Binding("SelectedColor") { Source = this, Converter = new ColorToBrushConverter() });
			TextBox hex = new TextBox { Width = BoxWidth, HorizontalAlignment = HorizontalAlignment.Left };
			hex.SetBinding(TextBox.TextProperty, new Binding("SelectedColor") { Source = this, Converter = new ColorToHexConverter(), Mode = BindingMode.TwoWay });
			panel.Children.Add(preview);
			panel.Children.Add(hex);
			Content = panel;
		}

		public Color SelectedColor
		{
			get { return (Color)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		private static void OnSelectedColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			MyColorPicker picker = (MyColorPicker)sender;
			Color color = (Color)e.NewValue;
			// Without this flag the first slider change would build a colour from the new red and
			// the old green and blue, e.g. going from (10,20,30) to (200,100,50) would set
			// (200,20,30) midway.
			picker.m_updating = true;
			picker.m_sliders[0].Value = color.R;
			picker.m_sliders[1].Value = color.G;
			picker.m_sliders[2].Value = color.B;
			picker.m_updating = false;
		}

		private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!m_updating)
				SelectedColor = Color.FromRgb((byte)m_sliders[0].Value, (byte)m_sliders[1].Value, (byte)m_sliders[2].Value);
		}
	}
}
