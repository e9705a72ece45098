namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	/// <summary>
	/// What the debugger shows of an async value view model.
	/// </summary>
	internal class AsyncValueViewModelDebuggerProxy
	{
		private readonly IAsyncValueViewModel _viewModel;

		public AsyncValueViewModelDebuggerProxy(IAsyncValueViewModel viewModel)
		{
			_viewModel = viewModel;
		}

		public string Name
		{
			get { return _viewModel.Name; }
		}

		public bool IsDisposed
		{
			get { return _viewModel.IsDisposed; }
		}
	}
}
