using System.Windows;
using System.Windows.Media;
using Galvonia.Icon;

namespace Examples
{
    /// <summary>
    /// A window showing a GalvoniaIcon with two of its colour brushes set (WPF: Windows only).
    /// </summary>
    public static class IconExample
    {
        public static int Run()
        {
            var icon = new GalvoniaIcon
            {
                Color1Brush = Brushes.SteelBlue,
                Color2Brush = Brushes.Orange,
                Content = "Galvonia"
            };
            var window = new Window { Title = "GalvoniaIcon", Width = 240, Height = 160, Content = icon };
            return new Application().Run(window);
        }
    }
}
