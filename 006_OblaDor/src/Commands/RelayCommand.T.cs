using System;
using System.Windows.Input;

namespace OblaDor.Commands
{
	/// <summary>
	/// The command parameter is passed, cast to T, to both CanExecute and Execute; a null
	/// parameter (WPF asks CanExecute before CommandParameter is bound) is passed as default(T).
	/// </summary>
	public class RelayCommand<T> : ICommand
	{
		#region Variables

		private readonly Action<T> _execute;
		private readonly Func<T, bool> _canExecute;

		#endregion

		#region c'Tor d'Tor

		public RelayCommand(Action<T> execute)
			: this(execute, null)
		{
		}

		public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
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

		public event EventHandler CanExecuteChanged = (i_Sender, i_E) => { };

		public void RaiseCanExecuteChanged()
		{
			CanExecuteChanged(this, EventArgs.Empty);
		}

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute(parameter == null ? default(T) : (T)parameter);
		}

		public void Execute(object parameter)
		{
			if (CanExecute(parameter))
			{
				_execute(parameter == null ? default(T) : (T)parameter);
			}
		}

		#endregion

		#endregion
	}
}
