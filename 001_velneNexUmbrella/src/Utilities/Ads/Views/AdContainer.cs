/*
 * A templated control that displays ads. It uses ServiceInfo, or falls back to an IAdsServiceInfo
 * from the service locator, and subscribes to the views that service produces for this container
 * and its Configuration. Each view is placed into the template's presenter on the UI dispatcher.
 * Changing either dependency property disposes the previous subscription and starts a new one.
 * Nothing happens until OnApplyTemplate has prepared the presenter and the dispatcher.
 */
using System;
using System.Reactive.Concurrency;
using Microsoft.Practices.ServiceLocation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using velneNex.Umbrella.Client;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Utilities.Core.Ads;
using System.Reactive.Linq;
using velneNex.Umbrella.Views.Extensions;

namespace velneNex.Umbrella.Utilities.Ads.Views
{
	[TemplatePart(Name = "PART_presenter", Type = typeof(ContentPresenter))]
	public class AdContainer : Control
	{
		#region ServiceInfo (DependencyProperty)
		public static readonly DependencyProperty ServiceInfoProperty = DependencyProperty.Register(
			"ServiceInfo",
			typeof(object),
			typeof(AdContainer),
			new PropertyMetadata(null, OnServiceInfoChanged)
		);

		private static void OnServiceInfoChanged(object snd, DependencyPropertyChangedEventArgs e)
		{
			var container = (AdContainer)snd;
			var newValue = (IAdsServiceInfo)e.NewValue;

			container.Update(newValue, container.Configuration);
		}

		public IAdsServiceInfo ServiceInfo
		{
			get => (IAdsServiceInfo)GetValue(ServiceInfoProperty);
			set => SetValue(ServiceInfoProperty, value);
		}
		#endregion

		#region Configuration (DependencyProperty)
		public static readonly DependencyProperty ConfigurationProperty = DependencyProperty.Register(
			"Configuration",
			typeof(object),
			typeof(AdContainer),
			new PropertyMetadata(null, OnConfigurationChanged)
		);

		private static void OnConfigurationChanged(object snd, DependencyPropertyChangedEventArgs e)
		{
			var container = (AdContainer)snd;
			var configuration = e.NewValue;

			container.Update(container.ServiceInfo, configuration);
		}

		public object Configuration
		{
			get => GetValue(ConfigurationProperty);
			set => SetValue(ConfigurationProperty, value);
		}
		#endregion

		private IDisposable _subscription;
		private ContentPresenter _presenter;
		private bool _isReady;
		private IScheduler _dispatcher;

		public AdContainer()
		{
		}

		/// <summary>
		/// A missing PART_presenter is replaced by an unattached ContentPresenter, so later updates
		/// never dereference null.
		/// </summary>
		protected override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_presenter = this.GetTemplateChild("PART_presenter") as ContentPresenter
				?? new ContentPresenter();

			_dispatcher = velneNex.Umbrella.Views.Services.UIThread.Current;

			// Set only after _presenter and _dispatcher are assigned. The Update that follows
			// picks up any property values set before the template was applied.
			_isReady = true;

			Update();
		}

		private void Update()
		{
			Update(ServiceInfo, Configuration);
		}

		private void Update(IAdsServiceInfo serviceInfo, object configuration)
		{
			// Property changes made before the template is applied are ignored here and replayed
			// by OnApplyTemplate.
			if (!_isReady)
			{
				return;
			}

			if (serviceInfo == null)
			{
				try
				{
					// A resolution failure is logged, and the method continues into the no-service
					// path below.
					serviceInfo = ServiceLocator.Current.SelectOrDefault(locator => locator.GetInstance<IAdsServiceInfo>());
				}
				catch (Exception e)
				{
					this.Log().Error("Failed to resolve service info", e);
				}
			}

			// The old stream is disposed even when no service is found, so it stops writing views
			// into the presenter.
			_subscription.SafeDispose();

			if (serviceInfo == null)
			{
				this.Log().Warn("No AdsServiceInfo, cannot process");
				return;
			}

			// ObserveOn moves each view onto the UI dispatcher before Content is set. Stream
			// errors are only logged.
			_subscription = serviceInfo
				.GetViews(new AdContainerInfo(this, configuration, _dispatcher))
				.ObserveOn(_dispatcher)
				.Do(view => _presenter.Content = view)
				.SubscribeToElement(
					this,
					_ => { },
					e => this.Log().Error("Failled to get the view for ads", e),
					() => { }
				);
		}
	}
}
