/*
 * Static helpers that search WPF logical and visual trees, downward for all descendants of a type
 * and upward for the nearest ancestor of a type. Downward searches recurse depth-first and return
 * filled lists; upward searches use LogicalTreeHelper, VisualTreeHelper, or GetParent, which mixes
 * logical and visual parents so elements hosted in popups or content elements can still reach
 * their ancestors. None of the searches count the starting object itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace OblaDor.Helpers
{
	public static class WpfTreeUtilities
	{
		public static List<T> FindLogicalChildren<T>(object i_Obj) where T : DependencyObject
		{
			var returnValue = new List<T>();
			// LogicalTreeHelper.GetChildren can yield plain objects such as strings, so the
			// recursion takes object and returns an empty list for anything not a
			// DependencyObject.
			var d = i_Obj as DependencyObject;

			if (d != null)
			{
				foreach (var subObj in LogicalTreeHelper.GetChildren(d))
				{
					if (subObj is T)
					{ returnValue.Add((T)subObj); }

					var subChildren = FindLogicalChildren<T>(subObj);
					returnValue.AddRange(subChildren);
				}
			}
			return returnValue;
		}


		public static List<object> FindLogicalChildren(object i_Obj, Type i_Type)
		{
			var returnValue = new List<object>();
			var d = i_Obj as DependencyObject;

			if (d != null)
			{
				foreach (var subObj in LogicalTreeHelper.GetChildren(d))
				{
					// Exact type match: searching for Control skips a Button, unlike the generic
					// overload, which also accepts subclasses.
					if (subObj.GetType() == i_Type)
					{ returnValue.Add(subObj); }

					var subChildren = FindLogicalChildren(subObj, i_Type);
					returnValue.AddRange(subChildren);
				}
			}
			return returnValue;
		}

		public static List<T> FindVisualChildren<T>(DependencyObject i_DepObj) where T : DependencyObject
		{
			var returnValue = new List<T>();
			if (i_DepObj != null)
			{
				for (var i = 0; i < VisualTreeHelper.GetChildrenCount(i_DepObj); i++)
				{
					var child = VisualTreeHelper.GetChild(i_DepObj, i);
					if (child != null && child is T)
					{ returnValue.Add((T) child); }

					var subChildren = FindVisualChildren<T>(child);
					if (subChildren != null && subChildren.Any())
						foreach (var subChild in subChildren)
							returnValue.Add(subChild);
				}
			}
			return returnValue;
		}

		public static T FindVisualParent<T>(DependencyObject i_Sender) where T : DependencyObject
		{
			if (i_Sender == null)
				return null;

			// Recursion continues until a parent of type T or the visual root is reached; null
			// input or reaching the root returns null.
			if (VisualTreeHelper.GetParent(i_Sender) is T)
			{ return VisualTreeHelper.GetParent(i_Sender) as T; }
			var parent = VisualTreeHelper.GetParent(i_Sender);
			return FindVisualParent<T>(parent);
		}

		public static T FindLogicalParent<T>(DependencyObject i_Sender) where T : DependencyObject
		{
			if (i_Sender == null)
				return null;

			if (LogicalTreeHelper.GetParent(i_Sender) is T)
			{ return LogicalTreeHelper.GetParent(i_Sender) as T; }

			var parent = LogicalTreeHelper.GetParent(i_Sender);
			return FindLogicalParent<T>(parent);
		}

		public static DependencyObject GetParent(DependencyObject i_Obj)
		{
			if (i_Obj == null)
				return null;

			// If the current element is a ContentElement, first try getting its parent using ContentOperations.
			var ce = i_Obj as ContentElement;
			// Content elements such as a Run inside a text flow are not Visuals, so their parent
			// comes from ContentOperations, then from the FrameworkContentElement Parent property.
			if (ce != null)
			{
				var parent = ContentOperations.GetParent(ce);
				if (parent != null)
					return parent;

				var fce = ce as FrameworkContentElement;
				return fce != null ? fce.Parent : null;
			}

			// If the instance is a FrameworkElement...
			var frameworkElement = i_Obj as FrameworkElement;
			if (frameworkElement != null)
			{
				// ...the information from its Parent property is used, if it is set. This is to account for elements that are on Popups or similar elements as floating 
				// as they are unlikely to be connected to parents via visual tree helper.
				var parent = frameworkElement.Parent;
				if (parent != null)
					return parent;
			}

			// If the element is a Visual or Viz3D and it could not get the parent from the Parent property, then VisualTreeHelper is used.
			return VisualTreeHelper.GetParent(i_Obj);
		}

		public static T FindVisualAncestor<T>(DependencyObject i_DependencyObject) where T : class
		{
			DependencyObject parent = i_DependencyObject;

			do
			{
				parent = GetParent(parent);
			} while ((parent != null) && !(parent is T));

			return parent as T;
		}

		public static T FindLogicalAncestor<T>(DependencyObject i_DependencyObject) where T : class
		{
			DependencyObject parent = i_DependencyObject;

			do
			{
				// Unlike FindVisualAncestor, only logical parents are followed, so an element with
				// no logical parent ends the walk with null.
				parent = LogicalTreeHelper.GetParent(parent);
			} while ((parent != null) && !(parent is T));

			return parent as T;
		}

		public static DependencyObject FindVisualAncestorWithBehavior<T>(DependencyObject i_DependencyObject) where T : class
		{
			DependencyObject parent = i_DependencyObject;
			bool hasBehavior = false;
			do
			{
				parent = GetParent(parent);
				if ( parent != null )
				{
					// The loop also stops at the first ancestor whose attached behaviors include
					// one of type T; that ancestor is returned, or null once the root is passed.
					BehaviorCollection blist = Interaction.GetBehaviors ( parent ); //calling the behavior attached inside page properties

					foreach ( T beh in blist.OfType < T > ( ) )
					{
						hasBehavior = true;
					}
				}
			} while ((parent != null) && !(parent is T) && !hasBehavior);


			return parent;
		}

		public static DependencyObject FindVisualParentBefore<T>(DependencyObject i_DependencyObject, DependencyObject i_Top)
		{
			DependencyObject parent = i_DependencyObject;

			do
			{
				parent = GetParent(parent);
				// i_Top is checked before the type test, so reaching i_Top returns null even when
				// i_Top itself is a T.
				if (parent != null && parent.Equals(i_Top))
				{ return null; }
			} while ((parent != null) && !(parent is T));


			return parent;
		}
	}
}
