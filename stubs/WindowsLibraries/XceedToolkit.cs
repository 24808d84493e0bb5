// Stand-in for the Xceed WPF toolkit (Extended WPF Toolkit): only WatermarkTextBox and ColorPicker,
// with the members the Windows program uses.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A TextBox that shows its Watermark in grey while it is empty and has no focus.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark", typeof(object), typeof(WatermarkTextBox),
            new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).ShowWatermark()));

        private Brush background;

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public WatermarkTextBox()
        {
            Loaded += (s, e) => ShowWatermark();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            ShowWatermark();
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            ShowWatermark();
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            ShowWatermark();
        }

        // The watermark is drawn as the background, so the box keeps its own template.
        private void ShowWatermark()
        {
            if (!(Background is VisualBrush))
            {
                background = Background;
            }
            if (Watermark != null && string.IsNullOrEmpty(Text) && !IsKeyboardFocused)
            {
                var label = new TextBlock { Text = Watermark.ToString(), Foreground = Brushes.Gray, Margin = new Thickness(3, 1, 0, 0) };
                // This stub paints the watermark as a VisualBrush background. The toolkit shows it
                // in a part of its control template and leaves Background alone.
                Background = new VisualBrush(label) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Center };
            }
            else
            {
                Background = background;
            }
        }
    }

    /// <summary>
    /// A drop-down of the named colours. Choosing one sets SelectedColor, and every change of
    /// SelectedColor raises SelectedColorChanged.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public ColorPicker()
        {
            // This stub offers only the named Colors properties in a drop-down list. The toolkit's
            // ColorPicker opens a popup with colour palettes and an advanced colour editor.
            ItemsSource = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => new ComboBoxItem { Content = p.Name, Tag = (Color)p.GetValue(null), Background = new SolidColorBrush((Color)p.GetValue(null)) })
                .ToList();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is ComboBoxItem item)
            {
                SelectedColor = (Color)item.Tag;
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            var color = (Color?)e.NewValue;
            // This stub fills the whole box with the chosen colour. The toolkit shows the colour
            // in a small swatch.
            picker.Background = color.HasValue ? new SolidColorBrush(color.Value) : null;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, color, SelectedColorChangedEvent));
        }
    }
}
