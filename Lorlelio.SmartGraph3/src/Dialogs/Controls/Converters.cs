/*
 * WPF value converters that turn slider doubles into bytes and RGB channels into a Color or brush,
 * write colors as six-digit hex and parse them back, and turn a color into a fully saturated
 * preview color or into Thickness margins that place pointers. The preview and hue-pointer
 * converters both check the static MyColorPicker.KeepPreviewColor flag first. The pointer
 * converters scale their offsets by MyColorPicker.BoxWidth and BoxHeight. Several converters
 * return Binding.DoNothing to leave the bound target or source unchanged when a value cannot or
 * should not be mapped.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
    //----------------------------------------------------------------------------
    // Byte Converter
    //

    [ValueConversion(typeof(double), typeof(byte))]
    public class DoubleToByteConverter : IValueConverter
    {
        /// <summary>
        /// Casting from double drops the fraction, so a value of 127.9 becomes byte 127; the boxed
        /// value must be a double or the unboxing cast throws.
        /// </summary>
        public object Convert(object value, Type type_target, object param, CultureInfo culture)
        {
            return (byte)(double)value;
        }

        public object ConvertBack(object value, Type type_target, object param, CultureInfo culture)
        {
            return (double)value;
        }
    }

    //----------------------------------------------------------------------------
    // Color Brush Converter
    //

    [ValueConversion(typeof(Color), typeof(SolidColorBrush))]
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type type_target, object param, CultureInfo culture)
        {
            return new SolidColorBrush((Color)value);
        }

        public object ConvertBack(object value, Type type_target, object param, CultureInfo culture)
        {
            // Only a SolidColorBrush can be turned back; any other brush type fails the cast.
            return ((SolidColorBrush)value).Color;
        }
    }

    //----------------------------------------------------------------------------
    // HEX Converter
    //

    [ValueConversion(typeof(Color), typeof(String))]
    public class ColorToHexConverter : IValueConverter
    {
        public object Convert(object value, Type type_target, object param, CultureInfo culture)
        {
            Color the_color;
            // Besides a Color, any value whose ToString gives a color string that ColorConverter
            // can parse is accepted.
            if (value is Color)
            {
                the_color = (Color)value;
            }
            else
            {
                the_color = (Color)ColorConverter.ConvertFromString(value.ToString());
            }
            // Each channel is written as two uppercase hex digits, padded with a leading zero
            // below 16, so R=10, G=255, B=0 yields "0AFF00"; alpha is dropped and no '#' is added.
            String the_hex_string = String.Empty;
            if (the_color.R < 16) the_hex_string += "0";
            the_hex_string += the_color.R.ToString("X");
            if (the_color.G < 16) the_hex_string += "0";
            the_hex_string += the_color.G.ToString("X");
            if (the_color.B < 16) the_hex_string += "0";
            the_hex_string += the_color.B.ToString("X");

            return the_hex_string;
        }

        public object ConvertBack(object value, Type type_target, object param, CultureInfo culture)
        {
            String the_hex_string = (String)value;
            // Only exactly six characters are parsed; any other length leaves the source color
            // untouched.
            if (the_hex_string.Length != 6)
            {
                return System.Windows.Data.Binding.DoNothing;
            }
            Byte[] the_colors = new Byte[3];
            // A non-hex pair makes Byte.Parse throw, and the catch turns that into DoNothing as
            // well.
            try
            {
                the_colors[0] = Byte.Parse(the_hex_string.Substring(0, 2), NumberStyles.HexNumber);
                the_colors[1] = Byte.Parse(the_hex_string.Substring(2, 2), NumberStyles.HexNumber);
                the_colors[2] = Byte.Parse(the_hex_string.Substring(4, 2), NumberStyles.HexNumber);
            }
            catch
            {
                return System.Windows.Data.Binding.DoNothing;
            }
            // FromRgb sets alpha to 255, so a color coming back from hex is always opaque.
            return Color.FromRgb(the_colors[0], the_colors[1], the_colors[2]);
        }
    }

    //----------------------------------------------------------------------------
    // PreviewConverter

    [ValueConversion(typeof(Color), typeof(Color))]
    public class PreviewColorConverter : IValueConverter
    {
        public object Convert(object value, Type type_target, object param, CultureInfo culture)
        {
            // While the shared KeepPreviewColor flag is set, the preview keeps its current value.
            if (MyColorPicker.KeepPreviewColor)
            {
                return System.Windows.Data.Binding.DoNothing;
            }
            
            Color the_color = (Color)value;

            // The preview keeps the hue but pushes saturation and brightness to full: the largest
            // channel becomes 255, the smallest 0 and the middle one is scaled linearly between
            // them; for example (200, 100, 50) has max 200 and min 50, giving R=255, B=0 and
            // G=255*(100-50)/150=85.
            Byte[] v = new Byte[3] { the_color.R, the_color.G, the_color.B };
            Byte the_max = Math.Max(v[0], Math.Max(v[1], v[2]));
            Byte the_min = Math.Min(v[0], Math.Min(v[1], v[2]));
            Byte[] the_preview_color = new Byte[3];

            // return that not to reset light mark
            if (the_max == the_min)
            {
                // With all channels equal there is no hue to show.
                return System.Windows.Data.Binding.DoNothing;
            }

            for (Int32 i = 0; i < 3; ++i)
            {
                // The max test runs first, so channels that tie for max all get 255 and channels
                // that tie for min all get 0.
                if (v[i] == the_max)
                {
                    // set strongest color to full value
                    the_preview_color[i] = 0xff;
                }
                else if (v[i] == the_min)
                {
                    // earase weakest color completly
                    the_preview_color[i] = 0;
                }
                else
                {
                    // stupid redistribute the other colors
                    the_preview_color[i] = (Byte)(255.0 * (v[i] - the_min) / (the_max - the_min));
                }
            }
            return Color.FromRgb(the_preview_color[0], the_preview_color[1], the_preview_color[2]);
        }

        public object ConvertBack(object value, Type type_target, object param, CultureInfo culture)
        {
            // Any update from target to source throws, so this converter only works in one-way
            // bindings.
            throw new Exception("Conversion not implemented.");
        }
    }

    //----------------------------------------------------------------------------
    // MultiRgbConverter

    public class RgbToColorConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type type_target, object param, CultureInfo culture)
        {
            // value[0..2] are R, G and B as boxed doubles; each byte cast drops the fraction.
            Color the_color = Color.FromRgb((Byte)(Double)value[0], (Byte)(Double)value[1], (Byte)(Double)value[2]);
            if (type_target == typeof(Color))
            {
                return the_color;
            }

            // The type match is exact, so a target typed as SolidColorBrush or object gets
            // DoNothing instead of a brush.
            if (type_target == typeof(Brush))
            {
                return new SolidColorBrush(the_color);
            }
            return System.Windows.Data.Binding.DoNothing;
        }

        public object[] ConvertBack(object value, Type[] type_target, object param, CultureInfo culture)
        {
            Color the_color;
            if (value is Color)
            {
                the_color = (Color)value;
            }
            else if (value is SolidColorBrush)
            {
                the_color = ((SolidColorBrush)value).Color;
            }
            else
            {
                return null;
            }
            // Channels are boxed as doubles in R, G, B order, matching what Convert unboxes.
            object[] the_rgb = new object[3];
            the_rgb[0] = (Double)the_color.R;
            the_rgb[1] = (Double)the_color.G;
            the_rgb[2] = (Double)the_color.B;

            return the_rgb;  
        }
    }

    //----------------------------------------------------------------------------
    // PointerPosition Converter

    [ValueConversion(typeof(Color), typeof(Thickness))]
    public class ColorToPointerConverter : IValueConverter
    {
        public object Convert(object value, Type type_target, object param, CultureInfo culture)
        {
            Color the_color = (Color)value;
            Thickness the_thickness = new Thickness();

            Byte the_max = Math.Max(the_color.R, Math.Max(the_color.G, the_color.B));
            Byte the_min = Math.Min(the_color.R, Math.Min(the_color.G, the_color.B));
            // Black (max 0) is skipped, which also prevents a division by zero in the Left
            // formula.
            if (the_max == 0)
            {
                return System.Windows.Data.Binding.DoNothing;
            }
            
            // Left falls as the ratio min/max rises, and Top falls as max rises; both are shifted
            // by 4. With BoxWidth=BoxHeight=100, (255,0,0) gives Left 96 and Top -4, and
            // (255,255,255) gives Left -4 and Top -4.
            the_thickness.Left = MyColorPicker.BoxWidth - ((Int32)the_min / (Double)the_max * MyColorPicker.BoxWidth) - 4.0;
            the_thickness.Top = MyColorPicker.BoxHeight - (Double)the_max / 255 * MyColorPicker.BoxHeight - 4.0;

            return the_thickness;
        }

        public object ConvertBack(object value, Type type_target, object param, CultureInfo culture)
        {
            throw new Exception("Conversion not implemented.");
        }
    }

    //----------------------------------------------------------------------------
    // RainbowPointerPosition Converter

    [ValueConversion(typeof(Color), typeof(Thickness))]
    public class ColorToRainbowPointerConverter : IValueConverter
    {
        public object Convert(object value, Type type_target, object param, CultureInfo culture)
        {
            if (MyColorPicker.KeepPreviewColor)
            {
                return System.Windows.Data.Binding.DoNothing;
            }
            
            Color the_color = (Color)value;
            Thickness the_thickness = new Thickness();
            // Left is fixed; only Top moves with the hue.
            the_thickness.Left = -1;

            // Top steps through six segments of about one sixth of BoxHeight each, minus 2. The
            // segment depends on which channel is largest and whether the following channel is
            // above the minimum; a grey has no hue and is skipped.
            Byte the_max = Math.Max(the_color.R, Math.Max(the_color.G, the_color.B));
            Byte the_min = Math.Min(the_color.R, Math.Min(the_color.G, the_color.B));
            if (the_max == the_min)
            {
                return System.Windows.Data.Binding.DoNothing;
            }

            // The three checks are not exclusive, so when two channels tie for max the later block
            // overwrites Top; for (255,255,0) both blocks give 0.167*BoxHeight-2. With BoxHeight
            // 100, pure red gives Top -2 and pure blue gives 0.667*100-2=64.7.
            if (the_color.R == the_max)
            {
                if (the_color.B > the_min)
                {
                    the_thickness.Top = MyColorPicker.BoxHeight * (0.833 + (Double)(the_max - the_color.B) / (the_max - the_min) * 0.167) - 2.0;
                }
                else
                {
                    the_thickness.Top = MyColorPicker.BoxHeight * ((Double)(the_color.G - the_min) / (the_max - the_min)) * 0.167 - 2.0;
                }
            }
            if (the_color.G == the_max)
            {
                if (the_color.R > the_min)
                {
                    the_thickness.Top = MyColorPicker.BoxHeight * (0.167 + (Double)(the_max - the_color.R) / (the_max - the_min) * 0.166) - 2.0;
                }
                else
                {
                    the_thickness.Top = MyColorPicker.BoxHeight * (0.333 + (Double)(the_color.B - the_min) / (the_max - the_min) * 0.167) - 2.0;
                }
            }
            if (the_color.B == the_max)
            {
                if (the_color.G > the_min)
                {
                    the_thickness.Top = MyColorPicker.BoxHeight * (0.5 + (Double)(the_max - the_color.G) / (the_max - the_min) * 0.167) - 2.0;
                }
                else
                {
                    the_thickness.Top = MyColorPicker.BoxHeight * (0.667 + (Double)(the_color.R - the_min) / (the_max - the_min) * 0.166) - 2.0;
                }
            }

            return the_thickness;
        }

        public object ConvertBack(object value, Type type_target, object param, CultureInfo culture)
        {
            throw new Exception("Conversion not implemented.");
        }
    }
}
