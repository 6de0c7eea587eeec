/*
 * Extension helpers for WPF visuals: a test of whether an element lies wholly inside a container,
 * and walks up or down the visual tree to find elements of a given type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace OblaDor.Helpers
{
	public static class UiHelper
	{
		public static bool IsFullyVisible ( this FrameworkElement i_element, FrameworkElement i_container, double i_heightOffset = 0, double i_widthOffset = 0 )
		{
			if ( !i_element.IsVisible )
				return false;

			// Offsets enlarge the element's box before it is mapped into container coordinates; a
			// 100x20 element whose top is at 590 in a 600-high container fails, since its bottom
			// lands at 610.
			var bounds = i_element.TransformToVisual ( i_container ).TransformBounds ( new Rect ( 0.0, 0.0, i_element.ActualWidth + i_widthOffset, i_element.ActualHeight + i_heightOffset ) );
			var rect = new Rect ( 0.0, 0.0, i_container.ActualWidth, i_container.ActualHeight );

			return rect.Contains ( bounds );
		}

		public static T FindVisualAncestorOfType < T > ( this DependencyObject Elt ) where T : DependencyObject
		{
			for ( DependencyObject Parent = VisualTreeHelper.GetParent ( Elt ); Parent != null; Parent = VisualTreeHelper.GetParent ( Parent ) )
			{
				if ( Parent is T correctlyTyped )
					return correctlyTyped;

				// Augmentation is for when the logical parent is another element of the very same type.
				if ( Parent is FrameworkElement fwelt && fwelt.Parent != null && fwelt.Parent is T )
					return fwelt.Parent as T;
			}

			return null;
		}

		/// <summary>
		/// Lazy depth-first walk: each child is yielded before its own descendants.
		/// </summary>
		public static IEnumerable < T > FindVisualChildren < T > ( this DependencyObject depObj ) where T : DependencyObject
		{
			if ( depObj != null )
			{
				for ( int i = 0 ; i < VisualTreeHelper.GetChildrenCount ( depObj ) ; i++ )
				{
					DependencyObject child = VisualTreeHelper.GetChild ( depObj, i );

					if ( child != null && child is T )
						yield return ( T )child;

					foreach ( T childOfChild in FindVisualChildren < T > ( child ) )
					{
						yield return childOfChild;
					}
				}
			}
		}
	}
}
