/*
 * ICommand wrapping a parameterless action and an optional parameterless guard; neither one uses
 * the command parameter.
 */
using System;
using System.Windows.Input;

namespace OblaDor.Commands
{
	public class RelayCommand : ICommand
	{
		#region Variables

		private readonly Action _execute;
		private readonly Func<bool> _canExecute;

		#endregion

		#region c'Tor d'Tor

		public RelayCommand(Action execute)
			: this(execute, null)
		{
		}

		public RelayCommand(Action execute, Func<bool> canExecute)
		{
			if (execute == null)
			{
				throw new ArgumentNullException("execute");
			}

			_execute = execute;
			_canExecute = canExecute;
		}

		#endregion

		#region Public methods

		#region ICommand Implementation

		/// <summary>
		/// The event fires only when RaiseCanExecuteChanged is called.
		/// </summary>
		public event EventHandler CanExecuteChanged = (i_Sender, i_E) => { };

		public void RaiseCanExecuteChanged()
		{
			CanExecuteChanged(this, EventArgs.Empty);
		}

		[System.Diagnostics.DebuggerStepThrough]
		public bool CanExecute(object parameter)
		{
			// Without a guard, the command is always executable.
			return _canExecute == null || _canExecute();
		}

		public void Execute(object parameter)
		{
			// The guard is checked again here, so a direct call while the command is disabled does
			// nothing.
			if(CanExecute(parameter) == true)
			{
				_execute();
			}
		}

		#endregion

		#endregion
	}
}
