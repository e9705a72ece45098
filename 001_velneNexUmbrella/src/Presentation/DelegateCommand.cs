namespace velneNex.Umbrella.Presentation {
	using System;
	using System.Collections.Generic;
	using System.Windows.Input;


	public class DelegateCommand<T> : ICommand
	{
		private readonly bool isAutomaticRequeryDisabled;
		private List<WeakReference> canExecuteChangedHandlers;

		/// <summary>
		/// Initializes a new instance of the <see cref="DelegateCommand{T}"/> class.
		/// </summary>
		public DelegateCommand(Action<T> executeMethod)
			: this(executeMethod, null, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DelegateCommand{T}"/> class.
		/// </summary>
		public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, bool isAutomaticRequeryDisabled)
		{
			if (executeMethod == null) {
				throw new ArgumentNullException("executeMethod");
			}

			ExecuteMethod = executeMethod;
			CanExecuteMethod = canExecuteMethod;
			this.isAutomaticRequeryDisabled = isAutomaticRequeryDisabled;
		}

		/// <summary>
		/// Gets or sets the delegate to be invoked when the command is executed.
		/// </summary>
		public Action<T> ExecuteMethod { get; private set; }

		/// <summary>
		/// Gets or sets the delegate to be invoked when the command is determining if it can be executed.
		/// </summary>
		public Func<T, bool> CanExecuteMethod { get; private set; }

		public bool CanExecute(T parameter)
		{
			return CanExecuteMethod == null || CanExecuteMethod(parameter);
		}

		#region ICommand Members

		/// <summary>
		/// ICommand.CanExecuteChanged implementation
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add
			{
				CommandManagerHelper.AddWeakReferenceHandler(ref canExecuteChangedHandlers, value, 2);
			}
			remove
			{
				CommandManagerHelper.RemoveWeakReferenceHandler(canExecuteChangedHandlers, value);
			}
		}

		bool ICommand.CanExecute(object parameter)
		{
			// if T is of value type and the parameter is not
			// set yet, then return false if CanExecute delegate
			// exists, else return true
			if (parameter == null && typeof(T).IsValueType) {
				return (CanExecuteMethod == null);
			}
			return CanExecute((T)parameter);
		}

		void ICommand.Execute(object parameter)
		{
			Execute((T)parameter);
		}

		#endregion

		public void Execute(T parameter)
		{
			if (ExecuteMethod != null) {
				ExecuteMethod(parameter);
			}
		}
	}
}
