/*
 * Tracks popup windows keyed by their view model so they can later be found or closed by that key,
 * and keeps each popup sized and placed over its parent window. ShowWindow records the pair, hooks
 * the parent's LocationChanged and SizeChanged events and, when DoModal is set, disables the
 * parent; CloseWindow undoes these steps for one key. Any parent move or resize re-fits every
 * registered popup that has a parent, not only the ones owned by the window that moved. A single
 * shared instance is reached through Instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace OblaDor.Helpers
{
	public class PopupWindowManager
	{
		#region Private Fields

		private static PopupWindowManager mPopupWindowManager;
		/// <summary>
		/// Keys are view models, or the window's DataContext when no view model is given; one entry
		/// per key.
		/// </summary>
		private readonly Dictionary < object, PopupWindowItem > mWindowManager = new Dictionary < object, PopupWindowItem > ( );

		#endregion

		#region Public Properties

		public bool DoModal { get; set; }

		public static PopupWindowManager Instance => mPopupWindowManager ?? ( mPopupWindowManager = new PopupWindowManager ( ) );

		#endregion

		#region Public Methods

		public void ShowWindow ( Window i_Window, object i_ViewModel = null, Window i_ParentWindow = null )
		{
			// Registration comes first: Dictionary.Add throws if the key is already registered or
			// null, and then no events are hooked and the window is not shown.
			AddToWindowManager ( i_Window, i_ParentWindow, i_ViewModel );

			if ( i_ParentWindow != null )
			{
				i_ParentWindow.LocationChanged += RootWindowPositionChanged;
				i_ParentWindow.SizeChanged += RootWindowSizeChanged;
				i_Window.Owner = i_ParentWindow;
			}

			if ( DoModal && i_ParentWindow != null )
			{
				i_ParentWindow.IsEnabled = false;
			}

			i_Window.Show ( );
		}

		public void CloseWindow ( object i_ViewModel )
		{
			if ( i_ViewModel == null || !mWindowManager.ContainsKey ( i_ViewModel ) )
				return;

			var popup = mWindowManager [ i_ViewModel ];

			if ( popup != null )
			{
				popup.Popup.Close ( );

				if ( popup.Popup.Owner != null )
				{
					if ( DoModal )
					{ popup.Popup.Owner.IsEnabled = true; }

					popup.Popup.Owner.Focus ( );
				}

				if ( popup.Parent != null )
				{
					popup.Parent.LocationChanged -= RootWindowPositionChanged;
					popup.Parent.SizeChanged -= RootWindowSizeChanged;
				}
			}

			mWindowManager.Remove ( i_ViewModel );
		}

		public Window getMatchingPopupWindow ( object i_ViewModel )
		{
			return i_ViewModel == null || !mWindowManager.ContainsKey ( i_ViewModel ) ? null : mWindowManager [ i_ViewModel ]?.Popup;
		}

		#endregion

		#region Private Methods

		private void AddToWindowManager ( Window i_Window, Window i_ParentWindow, object i_ViewModel )
		{
			mWindowManager.Add ( i_ViewModel ?? i_Window.DataContext, new PopupWindowItem
			                                                          {
				                                                          Popup = i_Window,
				                                                          Parent = i_ParentWindow
			                                                          } );
		}

		private void RootWindowPositionChanged ( object i_Sender, System.EventArgs i_EventArgs )
		{
			RootWindowSizeOrPositionChanged ( );
		}

		private void RootWindowSizeChanged ( object i_Sender, System.EventArgs i_EventArgs )
		{
			RootWindowSizeOrPositionChanged ( );
		}

		private void RootWindowSizeOrPositionChanged ( )
		{
			foreach ( var popupWindowItem in mWindowManager.Where ( i_Entry => i_Entry.Value != null ) )
			{
				var windowItem = popupWindowItem.Value;

				if ( windowItem.Parent == null )
					continue;

				// Example: a parent at Left 100, Top 50 with ActualWidth 800 makes its popup 800
				// wide at Left 100, covering the parent exactly.
				windowItem.Popup.Width = windowItem.Parent.ActualWidth;
				windowItem.Popup.Height = windowItem.Parent.ActualHeight;
				windowItem.Popup.Left = windowItem.Parent.Left;
				windowItem.Popup.Top = windowItem.Parent.Top;
			}
		}

		#endregion

		#region Nested Classes

		private class PopupWindowItem
		{
			#region Public Properties

			public Window Popup { get; set; }

			public Window Parent { get; set; }

			#endregion
		}

		#endregion
	}
}
