using System;
using System.Threading;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Views.Extensions;
using velneNex.Umbrella.Views.Services;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Views.Controls
{
	/// <summary>
	/// A <see cref="Control"/> that supports waiting until it is ready to show content.
	/// The object in the <see cref="DataContext"/> may implement <see cref="IWaitable"/> or <see cref="IWaitable2"/>
	/// to indiciate when it is ready, otherwise the <see cref="Content"/> is shown immediately.
	/// The <see cref="WaitingTemplate"/> is shown until the content is available.
	/// </summary>
	[Windows.UI.Xaml.Markup.ContentPropertyAttribute(Name="Content")]
	public class IfDataContext : Windows.UI.Xaml.Controls.Control
	{
		private nint _nativeObjectReference;

		private void HoldNativeReference(Java.Lang.Object nativeObject)
		{
			try
			{
				var newRef = nativeObject
					.SelectOrDefault(o => Android.Runtime.JNIEnv.NewGlobalRef(o.Handle), IntPtr.Zero);

				var oldRef = Interlocked.Exchange(ref _nativeObjectReference, newRef);

				if (oldRef != IntPtr.Zero)
				{
					Android.Runtime.JNIEnv.DeleteGlobalRef(oldRef);
				}
			}
			catch (Exception e)
			{
				this.Log().Error("Failed to delete reference on native object", e);
			}
		}

		private void ReleaseNativeReference()
		{
			HoldNativeReference(null);
		}

		protected override void OnUnloaded()
		{
			ReleaseNativeReference();

			base.OnUnloaded();
		}

		protected override void OnDataContextChanged()
		{
			base.OnDataContextChanged();
			ProcessDataContextChanged(DataContext);
		}
		
		
		/// <summary>
		/// Identifies the <see cref="WaitingTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WaitingTemplateProperty = DependencyProperty.Register("WaitingTemplate", typeof(DataTemplate), typeof(IfDataContext), new PropertyMetadata(null));
		/// <summary>
		/// Gets or sets the template to show while the <see cref="DataContext"/> is waiting to be ready.
		/// </summary>
		public DataTemplate WaitingTemplate
		{
			get { return (DataTemplate)GetValue(WaitingTemplateProperty); }
			set { SetValue(WaitingTemplateProperty, value); }
		}
		
		public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(IFrameworkElement), typeof(IfDataContext), new PropertyMetadata(null, (snd, e) => OnContentChanged(snd, e)));


		private static void OnContentChanged(object dependencyobject, Windows.UI.Xaml.DependencyPropertyChangedEventArgs args)
		{
			(dependencyobject as IfDataContext)?.HoldNativeReference(args.NewValue as Java.Lang.Object);
		}

		/// <summary>
		/// Gets or sets the content to show when the <see cref="DataContext"/> is ready.
		/// </summary>
		public IFrameworkElement Content
		{
			get { return (IFrameworkElement)GetValue(ContentProperty); }
			set { SetValue(ContentProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="Delay"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DelayProperty = DependencyProperty.Register("Delay", typeof(TimeSpan), typeof(IfDataContext), new PropertyMetadata(default(TimeSpan)));

		/// <summary>
		/// Gets or sets a value how long to wait after the DataContext is ready before showing content.
		/// This can be useful to prevent flicker when the data is already available.
		/// </summary>
		public TimeSpan Delay
		{
			get { return (TimeSpan)GetValue(DelayProperty); }
			set { SetValue(DelayProperty, value); }
		}

		
		public static readonly DependencyProperty InvalidateLayoutOnChangeProperty = DependencyProperty.Register("InvalidateLayoutOnChange", typeof(bool), typeof(IfDataContext), new PropertyMetadata(true));
		public bool InvalidateLayoutOnChange
		{
			get { return (bool)GetValue(InvalidateLayoutOnChangeProperty); }
			set { SetValue(InvalidateLayoutOnChangeProperty, value); }
		}
		
		private static long _nextNo = 1;
		private readonly SerialDisposable _subscription;
		private readonly SerialDisposable _delaySubscription;
		private readonly IScheduler _dispatcher;
		private readonly long _no;

		public IfDataContext()
		{
			_nativeObjectReference = IntPtr.Zero;
			_subscription = new SerialDisposable();
			_delaySubscription = new SerialDisposable();
			_no = _nextNo++;
			_dispatcher = UIThread.Current;
		}

		private void ProcessDataContextChanged(object dataContext)
		{
			if (dataContext != null)
			{
				var waitable = dataContext as Umbrella.Presentation.Light.IWaitable;
				var waitable2 = dataContext as Umbrella.Presentation.Light.IWaitable2;
				if (waitable != null)
				{
					Log("DataContextChanged - Waiting for IWaitable in DataContext - " + dataContext.GetType());
					_contentPresent = false;
					_delaySubscription.Disposable = null;
					_subscription.Disposable = waitable.WaitUntilReady.ObserveOn(_dispatcher)
						.SubscribeToElement(this,
							_ =>
							{
								_contentPresent = true;
								Update();
							},
							ex =>
							{
								this.Log().Error("WaitUntilReady-Subscription", ex);
							},
							() => { },
							SubscribeToElementOptions.DetectIsLoaded);

				}
				else if (waitable2 != null)
				{
					_contentPresent = false;
					_subscription.Disposable = null;
					_delaySubscription.Disposable = null;

					_delaySubscription.Disposable = _dispatcher.Schedule(async (CancellationToken token) =>
					{
						try
						{
							Log("DataContextChanged - Waiting for IWaitable2 in DataContext - " + dataContext.GetType());
							await waitable2.WaitUntilReady(token);
							_contentPresent = true;
							Update();
						}
						catch (Exception ex)
						{
							this.Log().Error("WaitUntilReady", ex);
						}
					});
				}
				else
				{
					Log("DataContextChanged - Content present and not implementing IWaitable or IWaitable2- " + dataContext.GetType());
					_subscription.Disposable = null;
					_delaySubscription.Disposable = null;
					_contentPresent = true;
				}
			}
			else
			{

				Log("DataContextChanged - Content not present (still waiting) - <NULL>");
				_subscription.Disposable = null;
				_delaySubscription.Disposable = null;
				_contentPresent = false;
			}
			Update();
		}

		private void Log(string str)
		{
			if (this.Log().IsDebugEnabled)
			{
				this.Log().Debug("IFDataContext[{0}, {1}] {2}".InvariantCultureFormat(Name, _no, str));
			}
		}


		private bool _contentPresent;
		private ContentPresenter _contentPresenter;

		private void Update()
		{
			if (DesignTimeHelper.IsInDesignTool && _contentPresenter != null)
			{
				_contentPresenter.ContentTemplate = null;
				_contentPresenter.Content = Content;
				OnContentApplied();
			}

			if (_contentPresenter == null)
			{
				Log("Update() - No Content Presenter yet");
				// Nope, wait until we apply the template to show content.
				return;
			}

			if (_contentPresent && _contentPresenter.Content != Content)
			{
				Log("Update() - Content is CHANGED!");
				_contentPresenter.Content = null; // to make sure it's not on the visual tree somewhere else.
			}

			if (_contentPresent && _contentPresenter.Content == null)
			{
				Log("Update() - Content is present");
				Action showContent = () =>
				{
					Log("Update() - Content is finally updated");
					_contentPresenter.ContentTemplate = null;
					_contentPresenter.Content = Content;
					OnContentApplied();

					if (InvalidateLayoutOnChange)
					{
						IFrameworkElementHelper.InvalidateMeasure(Content);
					}
				};
				if (Delay.Ticks > 0)
				{
					_delaySubscription.Disposable = System.Reactive.Concurrency.Scheduler.Schedule(_dispatcher, Delay, showContent);
				}
				else
				{
					showContent();
				}
				return;
			}

			if (_contentPresent == false)
			{
				Log("Update() - Content not present");
				_contentPresenter.Content = null;
				_contentPresenter.ContentTemplate = WaitingTemplate;
				if (InvalidateLayoutOnChange)
				{
					IFrameworkElementHelper.InvalidateMeasure(Content);
				}
			}
		}

		private void OnContentApplied()
		{
			ReleaseNativeReference();
		}

		/// <summary>
		/// Invoked when the control has loaded and the template has been applied.
		/// </summary>
		protected override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_contentPresenter = IFrameworkElementHelper.GetTemplateChild(this, "PART_Content") as ContentPresenter;

			if (_contentPresenter == null)
			{
				if (this.Log().IsErrorEnabled)
				{
					this.Log().ErrorFormat("The part name {0} cannot be found in the IfDataContext control template", "PART_Content");
				}
				_contentPresenter = new ContentPresenter();
			}

			Log("OnApplyTemplate()");
			Update();
		}
	}
}
