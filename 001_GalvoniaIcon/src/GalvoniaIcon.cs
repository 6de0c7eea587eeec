using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Galvonia.Icon{
    /// <summary>
    /// An icon control whose colors can be overridden
    /// </summary>
    public class GalvoniaIcon : ContentControl{
        #region Dependency Properties

        /// <summary>
        /// Override the first color
        /// </summary>
        public static readonly DependencyProperty Color1BrushProperty =
            DependencyProperty.Register("Color1Brush", typeof(Brush), typeof(GalvoniaIcon), new UIPropertyMetadata(null));

        /// <summary>
        /// Override the second color
        /// </summary>
        public static readonly DependencyProperty Color2BrushProperty =
            DependencyProperty.Register("Color2Brush", typeof(Brush), typeof(GalvoniaIcon), new UIPropertyMetadata(null));

        /// <summary>
        /// Override the third color
        /// </summary>
        public static readonly DependencyProperty Color3BrushProperty =
            DependencyProperty.Register("Color3Brush", typeof(Brush), typeof(GalvoniaIcon), new UIPropertyMetadata(null));

        /// <summary>
        /// Another color
        /// </summary>
        public static readonly DependencyProperty Color4BrushProperty =
            DependencyProperty.Register("Color4Brush", typeof(Brush), typeof(GalvoniaIcon), new UIPropertyMetadata(null));
        #endregion
        
        #region Properties
        /// <summary>
        /// Override the first color
        /// </summary>
        [System.ComponentModel.Category("Custom Colors")]
        public Brush Color1Brush {
            // Wrappers go through GetValue/SetValue only, because WPF bindings, styles and XAML
            // set the dependency property directly and skip this accessor; logic added here would
            // not run for them.
            get { return (Brush)GetValue(Color1BrushProperty); }
            set { SetValue(Color1BrushProperty, value); }
        }

        /// <summary>
        /// Override the second color
        /// </summary>
        [System.ComponentModel.Category("Custom Colors")]
        public Brush Color2Brush {
            // Default is null from the UIPropertyMetadata, so an unset colour reads as null, not a
            // transparent brush.
            get { return (Brush)GetValue(Color2BrushProperty); }
            set { SetValue(Color2BrushProperty, value); }
        }

        /// <summary>
        /// Override the third color
        /// </summary>
        [System.ComponentModel.Category("Custom Colors")]
        public Brush Color3Brush {
            // The registered name "Color3Brush" must match this property name exactly, or XAML
            // binding and the designer lose the link.
            get { return (Brush)GetValue(Color3BrushProperty); }
            set { SetValue(Color3BrushProperty, value); }
        }

        /// <summary>
        /// Another color
        /// </summary>
        [System.ComponentModel.Category("Custom Colors")]
        public Brush Color4Brush {
            // The Category attribute only groups the property under "Custom Colors" in designer
            // property grids; it has no runtime effect.
            get { return (Brush)GetValue(Color4BrushProperty); }
            set { SetValue(Color4BrushProperty, value); }
        }
        #endregion
    }
}
