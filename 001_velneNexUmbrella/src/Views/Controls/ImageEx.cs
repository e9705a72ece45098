/*
 * Shows an image from a string, Uri, Stream, Android Bitmap or BitmapDrawable above a placeholder
 * image, and reveals whichever has opened. Setting Source or DefaultSource clears that image's
 * "opened" flag and calls UpdateSource or UpdateDefaultSource. Each hands its template image part
 * to UpdateImageSource, which schedules an async load on the UI scheduler, awaits ImageOpened
 * through CreateImageLoaded, and then shows the image by visual state or by opacity. Each image's
 * pending load is held in a SerialDisposable, so a newer load or Unloaded disposes the older one.
 * UpdateSource does nothing until OnApplyTemplate has set _dispatcher, and Loaded runs both
 * updates again.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Diagnostics;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Views.Services;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace velneNex.Umbrella.Views.Controls
{
	/// <summary>
	/// ImageVisible shows the main image, DefaultVisible shows the placeholder and None shows
	/// neither; these states are used only when UseAnimations is true.
	/// </summary>
	[TemplateVisualState(Name = None, GroupName = ImageGroup)]
	[TemplateVisualState(Name = ImageVisible, GroupName = ImageGroup)]
	[TemplateVisualState(Name = DefaultVisible, GroupName = ImageGroup)]
	public class ImageEx : Control
	{
		private const string ImageGroup = "ImageGroup";
		private const string None = "None";
		private const string ImageVisible = "ImageVisible";
		private const string DefaultVisible = "DefaultVisible";
		private const string EltImage = "PART_Image";
		private const string EltImage_Default = "PART_DefaultImage";

		private Image _defaultImage;
		private Image _image;
		private Uri _ErrorImageSource;
		private IScheduler _dispatcher;
		/// <summary>
		/// Set to true once a load finishes or its source is null; while true, the matching Update
		/// call returns at once until SetDefaultSource or SetSource clears it.
		/// </summary>
		private bool _currentDefaultSourceOpened;
		private bool _currentSourceOpened;
		/// <summary>
		/// The source the latest main load was started for, so an equal source is not loaded twice;
		/// it is cleared when that load is disposed before it finishes.
		/// </summary>
		private object _currentSource;

		public object Source
		{
			get { return GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		public object DefaultSource
		{
			get { return GetValue(DefaultSourceProperty); }
			set { SetValue(DefaultSourceProperty, value); }
		}

		public Uri ErrorImageSource
		{
			get { return (Uri)GetValue(ErrorImageSourceProperty); }
			set { SetValue(ErrorImageSourceProperty, value); }
		}

		public Stretch Stretch
		{
			get { return (Stretch)GetValue(StretchProperty); }
			set { SetValue(StretchProperty, value); }
		}

		public Stretch DefaultStretch
		{
			get { return (Stretch)GetValue(DefaultStretchProperty); }
			set { SetValue(DefaultStretchProperty, value); }
		}

		public bool UseAnimations
		{
			get { return (bool)GetValue(UseAnimationsProperty); }
			set { SetValue(UseAnimationsProperty, value); }
		}

		public static void OnSourceChanged(object d, DependencyPropertyChangedEventArgs e)
		{
			((ImageEx)d).SetSource(e.NewValue);
		}

		public static void OnDefaultSourceChanged(object d, DependencyPropertyChangedEventArgs e)
		{
			((ImageEx)d).SetDefaultSource(e.NewValue as Uri);
		}

		public static void OnErrorImageSourceChanged(object d, DependencyPropertyChangedEventArgs e)
		{
			((ImageEx)d).SetErrorImageSource(e.NewValue as Uri);
		}

		public static void OnUseAnimationsChanged(object d, DependencyPropertyChangedEventArgs e)
		{
			((ImageEx)d).SetUseAnimations((bool)e.NewValue);
		}

		private void SetUseAnimations(bool useAnimations)
		{

		}

		private void SetErrorImageSource(Uri uri)
		{
			_ErrorImageSource = uri;
		}

		private void SetDefaultSource(object defaultSource)
		{
			_currentDefaultSourceOpened = false;
			UpdateDefaultSource(defaultSource);
		}

		private void SetSource(object source)
		{
			_currentSourceOpened = false;
			UpdateSource(source);
		}

		private void GoToState(string visibleState)
		{
			// Kept so the visibility selectors can tell whether the main image is already shown;
			// without animations, only Opacity changes and this value is left as it was.
			_lastState = visibleState;
			VisualStateManager.GoToState(this, visibleState, true);

		}

		/// <summary>
		/// Both callers pass a selector that ignores its argument and returns true unless the last
		/// state was ImageVisible, so a late placeholder load cannot switch the state back over the
		/// main image.
		/// </summary>
		private void Show(Func<string, bool> visibilitySelector, string targetVisualState, Image targetImage)
		{
			if (visibilitySelector(targetVisualState))
			{
				if (UseAnimations)
				{
					GoToState(targetVisualState);
				}
				else
				{
					targetImage.Opacity = 1;
				}
			}
		}

		private string _lastState = None;
		/// <summary>
		/// Assigning a new Disposable disposes the previous one, so only the newest load for each
		/// image stays scheduled.
		/// </summary>
		private readonly SerialDisposable _currentDefaultImageOpening = new SerialDisposable();
		private readonly SerialDisposable _currentSourceOpening = new SerialDisposable();

		public ImageEx()
		{
			// A Source set before the template is applied is dropped by the _dispatcher check in
			// UpdateSource, so this retries with the stored property values.
			Loaded += (snd, e) =>
			{
				UpdateSource();
				UpdateDefaultSource();
			};

			Unloaded += (snd, e) =>
			{
				// Disposing an unfinished main load also clears _currentSource, so the next Loaded
				// does not treat the same source as already shown.
				_currentSourceOpening.Disposable = null;
				_currentDefaultImageOpening.Disposable = null;
			};
		}

		protected override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_defaultImage = this.GetTemplateChild<Image>(EltImage_Default);
			_image = this.GetTemplateChild<Image>(EltImage);

			// UpdateSource returns early until this is set.
			_dispatcher = UIThread.Current.AsSafe();
		}

		private T GetTemplateChild<T>(string name) where T : class, IDependencyObject
		{
			var elt = IFrameworkElementHelper.GetTemplateChild(this, name) as T;

			if (elt == null)
			{
				this.Log().Error(name + " must be defined in the template");
			}

			return elt;
		}

		private void UpdateDefaultSource(object defaultSource = null)
		{
			if (!_currentDefaultSourceOpened)
			{
				// A null argument falls back to the DefaultSource property, so a null set through
				// SetDefaultSource loads the property value.
				defaultSource = defaultSource ?? DefaultSource;

				_currentDefaultImageOpening.Disposable = UpdateImageSource(
					_defaultImage,
					defaultSource,
					visibleState: DefaultVisible,
					invisibleState: None,
					visibilitySelector: state => _lastState != ImageVisible,
					onSourceLoaded: () => _currentDefaultSourceOpened = true
				);
			}
		}

		/// <summary>
		/// Returns early in this order: no template yet, source already opened, or an equal source
		/// already being loaded.
		/// </summary>
		private void UpdateSource(object source = null)
		{
			if (_dispatcher == null)
			{
				return;
			}

			if (_currentSourceOpened)
			{
				return;
			}

			source = source ?? Source;

			//if were already displaying this source, don't bother
			if (_currentSource != null && _currentSource.Equals(source))
			{
				return;
			}

			_currentSource = source;

			// Its hidden state is DefaultVisible, so a null Source brings the placeholder back.
			_currentSourceOpening.Disposable = UpdateImageSource(
				_image,
				source,
				visibleState: ImageVisible,
				invisibleState: DefaultVisible,
				visibilitySelector: state => _lastState != ImageVisible,
				onSourceLoaded: () => _currentSourceOpened = true
			);
		}

		/// <summary>
		/// Returns null when the template part is missing or the source is null, and assigning null
		/// to a SerialDisposable disposes any older load.
		/// </summary>
		private IDisposable UpdateImageSource(Image image, object source, string visibleState, string invisibleState, Func<string, bool> visibilitySelector, Action onSourceLoaded)
		{
			if (image == null)
			{
				return null;
			}

			if (source == null)
			{
				// A null source counts as loaded at once; the image is hidden and its Source
				// cleared.
				onSourceLoaded();
				if (UseAnimations)
				{
					GoToState(invisibleState);
				}
				else
				{
					image.Opacity = 0;
				}

				image.Source = null;
			}
			else
			{
				var scheduler = Concurrency.Schedulers.Default;

				// Tells the disposer below whether the load finished before it was disposed.
				var done = false;

				var current = _dispatcher.Schedule(async ct =>
				{
					try
					{
						await CreateImageLoaded(ct, image, source);

						onSourceLoaded();
						Show(visibilitySelector, visibleState, image);
						done = true;
					}
					catch (TaskCanceledException e)
					{
						if (this.Log().IsDebugEnabled)
						{
							this.Log().Debug(string.Format("Task canceled for image {0}", image.Name), e);
						}
					}
					catch (Exception e)
					{
						this.Log().Warn("Failed to load image [{0}]".InvariantCultureFormat(this.GetHashCode()), e);

						// The error image is set before the exception is rethrown to the
						// scheduler.
						if (_ErrorImageSource != null)
						{
							image.Source = _ErrorImageSource;
						}
						throw;
					}
				});

				return Disposable.Create(() =>
				{
					if (!done)
					{
						_currentSource = null;
					}
					current.Dispose();
				});
			}

			return null;
		}


		/// <summary>
		/// The task ends when ImageOpened fires, or is cancelled when ct is cancelled; both paths
		/// remove the handler. A source of another type, or a Uri with an empty OriginalString,
		/// gets an already finished task without setting Source, so the caller still marks it
		/// loaded and shows it.
		/// </summary>
		private Task CreateImageLoaded(System.Threading.CancellationToken ct, Image image, object source)
		{
			var tcs = new TaskCompletionSource<bool>();

			RoutedEventHandler handler = null;
			handler = (s, e) =>
			{
				tcs.TrySetResult(true);
				image.ImageOpened -= handler;
			};

			image.ImageOpened += handler;
			ct.Register(() =>
			{
				tcs.TrySetCanceled();
				image.ImageOpened -= handler;
			});

			var str = source as string;
			if (str != null)
			{
				image.Source = str;
				return tcs.Task;
			}

			var uri = source as Uri;
			if (uri != null && uri.OriginalString.HasValue())
			{
				image.Source = uri;
				return tcs.Task;
			}

			var stream = source as System.IO.Stream;
			if (stream != null)
			{
				image.Source = stream;
				return tcs.Task;
			}

			var bitmap = source as Android.Graphics.Bitmap;

			if (bitmap != null)
			{
				image.Source = bitmap;
				return tcs.Task;
			}

			var drawable = source as Android.Graphics.Drawables.BitmapDrawable;

			if(drawable != null)
			{
				image.Source = drawable;
				return tcs.Task;
			}

			return Task.FromResult(false);
		}

		/// <summary>
		/// Registered as attached properties; defaults are null for the sources, UniformToFill for
		/// Stretch, None for DefaultStretch and true for UseAnimations.
		/// </summary>
		public static readonly DependencyProperty SourceProperty =
			DependencyProperty.RegisterAttached("Source", typeof(object), typeof(ImageEx), new PropertyMetadata(null, OnSourceChanged));

		public static readonly DependencyProperty DefaultSourceProperty =
			DependencyProperty.RegisterAttached("DefaultSource", typeof(object), typeof(ImageEx), new PropertyMetadata(null, OnDefaultSourceChanged));

		public static readonly DependencyProperty ErrorImageSourceProperty =
			DependencyProperty.RegisterAttached("ErrorImageSource", typeof(Uri), typeof(ImageEx), new PropertyMetadata(null, OnErrorImageSourceChanged));

		public static readonly DependencyProperty StretchProperty =
			DependencyProperty.RegisterAttached("Stretch", typeof(Stretch), typeof(ImageEx), new PropertyMetadata(Stretch.UniformToFill));

		public static readonly DependencyProperty DefaultStretchProperty =
			DependencyProperty.RegisterAttached("DefaultStretch", typeof(Stretch), typeof(ImageEx), new PropertyMetadata(Stretch.None));

		public static readonly DependencyProperty UseAnimationsProperty =
			DependencyProperty.RegisterAttached("UseAnimations", typeof(bool), typeof(ImageEx), new PropertyMetadata(true, OnUseAnimationsChanged));
	}
}
