/*
 * A templated content control that, once loaded, subscribes to the ad service's stream and shows
 * each new ad in its content presenter, using the template that matches the ad's type. Taps open
 * the shown ad's click URL through the browser service. OnApplyTemplate must run before ads can
 * appear, because ads that arrive while _isReady is false are dropped rather than queued. Until an
 * ad with a usable template arrives, the root shows EmptyContent, or is collapsed if EmptyContent
 * is null. The ad subscription and any tap navigations are all added to one CompositeDisposable.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Utilities.Core.Ads;
using velneNex.Umbrella.Utilities.Tasks.Browser;
using velneNex.Umbrella.Utilities.Core.Ads.Entity;
using velneNex.Umbrella.Views.Extensions;
using velneNex.Umbrella.Views.Services;
using Windows.UI.Xaml.Input;
using Microsoft.Practices.ServiceLocation;

namespace velneNex.Umbrella.Utilities.Ads.Views
{
	[TemplatePart(Name = "PART_VisualRoot", Type = typeof (FrameworkElement))]
	[TemplatePart(Name = "PART_ContentPresenter", Type = typeof (ContentPresenter))]
	public class AdsControl : ContentControl, IDisposable
	{
		#region Properties

		public static readonly DependencyProperty TextTemplateProperty =
			DependencyProperty.Register(
				"TextTemplate", 
				typeof (DataTemplate), 
				typeof (AdsControl), 
				new PropertyMetadata(default(DataTemplate)));

		public DataTemplate TextTemplate
		{
			get { return (DataTemplate) GetValue(TextTemplateProperty); }
			set { SetValue(TextTemplateProperty, value); }
		}

		public static readonly DependencyProperty ImageTemplateProperty =
			DependencyProperty.Register(
				"ImageTemplate", 
				typeof (DataTemplate), 
				typeof (AdsControl), 
				new PropertyMetadata(default(DataTemplate)));

		public DataTemplate ImageTemplate
		{
			get { return (DataTemplate) GetValue(ImageTemplateProperty); }
			set { SetValue(ImageTemplateProperty, value); }
		}

		public static readonly DependencyProperty XhtmlTemplateProperty =
			DependencyProperty.Register(
				"XhtmlTemplate", 
				typeof (DataTemplate), 
				typeof (AdsControl), 
				new PropertyMetadata(default(DataTemplate)));

		public DataTemplate XhtmlTemplate
		{
			get { return (DataTemplate) GetValue(XhtmlTemplateProperty); }
			set { SetValue(XhtmlTemplateProperty, value); }
		}

		public static readonly DependencyProperty ErrorTemplateProperty =
			DependencyProperty.Register(
				"ErrorTemplate", 
				typeof (DataTemplate), 
				typeof (AdsControl), 
				new PropertyMetadata(default(DataTemplate)));

		public DataTemplate ErrorTemplate
		{
			get { return (DataTemplate) GetValue(ErrorTemplateProperty); }
			set { SetValue(ErrorTemplateProperty, value); }
		}

		/// <summary>
		/// Content shown when the template is applied, before any ad arrives; null keeps the whole
		/// root collapsed instead.
		/// </summary>
		public static readonly DependencyProperty EmptyContentProperty =
			DependencyProperty.Register(
				"EmptyContent", 
				typeof (object), 
				typeof (AdsControl), 
				new PropertyMetadata(default(object)));

		public object EmptyContent
		{
			get { return GetValue(EmptyContentProperty); }
			set { SetValue(EmptyContentProperty, value); }
		}

		#endregion

		#region Fields

		private readonly IAdsService _service;
		private readonly IBrowser _browser;
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

		private ContentPresenter _contentPresenter;
		private FrameworkElement _visualRoot;
		/// <summary>
		/// Set only in OnApplyTemplate, so template parts exist before RefreshAd touches them.
		/// </summary>
		private bool _isReady;
		/// <summary>
		/// Last ad passed to RefreshAd, recorded even when no template matched; OnTapped reads it.
		/// </summary>
		private AdDefinition _currentAd;

		#endregion

		public AdsControl(IAdsService service, IBrowser browser)
		{
			_service = service;
			_browser = browser;

			Loaded += OnLoaded;
			Tapped += OnTapped;
		}

		/// <summary>
		/// Parameterless constructor for XAML, which resolves both services from the global service
		/// locator.
		/// </summary>
		public AdsControl() : this(ServiceLocator.Current.GetInstance<IAdsService>(), ServiceLocator.Current.GetInstance<IBrowser>())
		{
		}

		#region IsReady

		protected override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Missing template parts are replaced with new detached elements, so later code never
			// hits null but nothing visible changes.
			_visualRoot = (GetTemplateChild("PART_VisualRoot") as FrameworkElement) ?? new Windows.UI.Xaml.Controls.Border();
			_contentPresenter = (GetTemplateChild("PART_ContentPresenter") as ContentPresenter) ?? new ContentPresenter();

			if (EmptyContent == null)
			{
				_visualRoot.Visibility = Visibility.Collapsed;
			}
			else
			{
				_contentPresenter.Content = EmptyContent;
				_visualRoot.Visibility = Visibility.Visible;
			}

			_isReady = true;
		}

		#endregion

		#region Data load & events

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// TakeUntil ends the stream on Unloaded; Where drops ads emitted before the template
			// is applied; DistinctUntilChanged skips an ad equal to the previous one; ObserveOn
			// moves RefreshAd onto the UI thread because it changes elements. Each Loaded adds a
			// new subscription.
			_service
				.GetAds(size: null)
				.TakeUntil(this.ObserveUnloaded())
				.Where(_ => _isReady)
				.DistinctUntilChanged()
				.ObserveOn(UIThread.Current)
				.Subscribe(
					RefreshAd,
					err =>
					{
						// After an error the stream ends and the last ad stays shown until the
						// control loads again.
						this.Log().Error("Ads service subscription failed", err);
					})
				.DisposeWith(_subscriptions);
		}

		private void OnTapped(object sender, TappedRoutedEventArgs e)
		{
			try
			{
				// The tap is marked handled only when there is a URL to open; otherwise it keeps
				// routing.
				if (_currentAd != null && _currentAd.ClickUrl.HasValue())
				{
					e.Handled = true;

					var navigation = new SingleAssignmentDisposable();
					_subscriptions.Add(navigation);

					navigation.Disposable = _browser
						.NavigateToAsync(_currentAd.ClickUrl)
						.Finally(() => _subscriptions.Remove(navigation))
						.Subscribe(x =>
						{
							if (!x)
							{
								// A false result means the browser reported that navigation didn't
								// happen, with no exception.
								this.Log().Error("Browser navigation failed", null);
							}
						},
						err => this.Log().Error(err.Message, err));
				}
			}
			catch (Exception err)
			{
				// Catches synchronous failures, such as a malformed URL throwing while the Uri is
				// built, so a tap never throws.
				this.Log().Error(err, null);
			}
		}

		private void RefreshAd(AdDefinition ad)
		{
			if (this.Log().IsDebugEnabled)
			{
				this.Log().DebugFormat("Displaying new [{0}] ad [{1}]", ad.Type, ad.ClickUrl);
			}

			// An ad type with no case here leaves template null, and the ad is hidden.
			var template = default(DataTemplate);
			switch (ad.Type)
			{
				case AdType.Text:
					template = TextTemplate;
					break;

				case AdType.Image:
					template = ImageTemplate;
					break;

				case AdType.Xhtml:
					template = XhtmlTemplate;
					break;

				case AdType.Error:
					template = ErrorTemplate;
					break;
			}

			_currentAd = ad;
			if (template == null)
			{
				_visualRoot.Visibility = Visibility.Collapsed;
			}
			else
			{
				// The template is set before the content so the ad is built with the template that
				// matches its type.
				_contentPresenter.ContentTemplate = template;
				_contentPresenter.Content = ad;
				_visualRoot.Visibility = Visibility.Visible;
			}
		}

		#endregion
	}
}
