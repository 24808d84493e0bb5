/*
 * Code-behind for a settings page that saves the application's settings whenever a color picker
 * changes and can reset four color pickers to fixed default colors.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace DogaRec.UI.Pages.Settings
{
    /// <summary>
    /// ColorSettings.xaml 的交互逻辑
    /// </summary>
    public partial class ColorSettings : Page
    {
        public ColorSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only persists the settings; the new color in the event args is not read or stored here.
        /// </summary>
        private void SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            Properties.Settings.Default.Save();
        }

        private void ColorResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Each string is an #AARRGGBB value with FF alpha, so the default colors are fully
            // opaque.
            colorPickerVideo.SelectedColor = (Color)ColorConverter.ConvertFromString("#FF57C8E1");
            colorPickerLibrary.SelectedColor = (Color)ColorConverter.ConvertFromString("#FFB6D433");
            colorPickerInfo.SelectedColor = (Color)ColorConverter.ConvertFromString("#FFF6A8C6");
            colorPickerSetting.SelectedColor = (Color)ColorConverter.ConvertFromString("#FFA696C8");
            // Saves once more after all four pickers have been set.
            Properties.Settings.Default.Save();
        }
    }
}
