using Microsoft.Practices.ServiceLocation;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// Base of what is injected by setting its service locator: the first locator set calls OnInjected.
	/// </summary>
	public abstract class Injectable : IServiceLocatorProvider
	{
		private IServiceLocator _serviceLocator;

		public virtual IServiceLocator ServiceLocator
		{
			get { return _serviceLocator; }
			set
			{
				var isFirst = _serviceLocator == null;
				_serviceLocator = value;
				if (isFirst && value != null)
				{
					OnInjected();
				}
			}
		}

		protected virtual void OnInjected()
		{
		}
	}
}
