/*
 * Reuses views built from a DataTemplate across controls that share a pool name, so a control
 * being loaded can take a view another control gave back. On Loaded, Realize pops the most
 * recently returned view for PoolName or, if none, calls LoadContent; on Unloaded, the current
 * Content goes back into that name's list with a timestamp and Content is cleared. A static
 * dictionary maps each pool name to a linked list, and every read or write of a list happens under
 * a lock on that list. A thread-pool job started by the static constructor sweeps every 60 seconds
 * and drops entries older than TimeToLive.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using Android.Graphics.Drawables;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Views.Services;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Scheduler = System.Reactive.Concurrency.Scheduler;
using ThreadPoolScheduler = System.Reactive.Concurrency.ThreadPoolScheduler;

namespace velneNex.Umbrella.Views.Controls
{
	[Windows.UI.Xaml.Markup.ContentProperty( Name= "PooledDataTemplate")]
	public class DataTemplatePool : ContentControl
	{
		public static readonly DependencyProperty PooledDataTemplateProperty = DependencyProperty.Register("PooledDataTemplate", typeof(DataTemplate), typeof(DataTemplatePool), new PropertyMetadata(null));

		#region PooledDataTemplate Dependency Property

		public DataTemplate PooledDataTemplate
		{
			get { return (DataTemplate)GetValue(PooledDataTemplateProperty); }
			set { SetValue(PooledDataTemplateProperty, value); }
		}
		#endregion

		public static readonly DependencyProperty PoolNameProperty = DependencyProperty.Register("PoolName", typeof(string), typeof(DataTemplatePool), new PropertyMetadata(null));

		#region PoolName Dependency Property

		public string PoolName
		{
			get { return (string)GetValue(PoolNameProperty); }
			set { SetValue(PoolNameProperty, value); }
		}
		#endregion

		public static TimeSpan TimeToLive { get; set; }
		public static bool IsPoolingEnabled { get; set; }

		private object Realize()
		{
			object item = null;
			// This check runs before the pooling check, so PoolName is required even when
			// IsPoolingEnabled is false.
			if (string.IsNullOrWhiteSpace(PoolName))
				throw new InvalidOperationException("You must specify a PoolName.  Common mistake would be to set Name instead of PoolName. Name=" + Name);
			

			var list = GetList(PoolName);

			if (IsPoolingEnabled)
			{
				// Keep the section small because we have to hold a lock to retrieve it; make sure you keep the section as small as possible.
				lock (list)
				{
					if (list.Count > 0)
					{
						// Taking from the tail makes the pool last-in first-out, so the oldest
						// entries stay at the head until the scavenger removes them.
						var tempDp = list.Last.Value;
						list.RemoveLast();
						item = tempDp.DependencyObject;
					}
				}
			}

			// create the item if it is not in the pool; Do this outside of the lock.
			if (item == null)
			{
				try
				{
					// Any exception here, including one from a null PooledDataTemplate, is logged
					// and rethrown to the Loaded handler.
					item = PooledDataTemplate.LoadContent();
				}
				catch (Exception ex)
				{
					this.Log().Error("Error in DataTemplate creation (LoadContent)", ex);
					throw;
				}
			}
			return item;
		}

		private class TemplateEntry
		{
			public TemplateEntry(object dependencyObject)
			{
				TimeStamp = DateTime.UtcNow;
				DependencyObject = dependencyObject;
			}

			/// <summary>
			/// Set when the view is returned to the pool rather than when it was created, so each
			/// return restarts its age.
			/// </summary>
			public DateTime TimeStamp { get; private set; }
			public object DependencyObject { get; private set; }
		}

		private static readonly SynchronizedDictionary<string, LinkedList<TemplateEntry>> _pool = new SynchronizedDictionary<string, LinkedList<TemplateEntry>>();

		static DataTemplatePool()
		{
			// Defaults are set before the scavenger starts, so the first sweep already sees a
			// one-minute TimeToLive.
			TimeToLive = TimeSpan.FromMinutes(1);
			IsPoolingEnabled = true;
			Scavenge();
		}

		private static LinkedList<TemplateEntry> GetList(string poolName)
		{
			return _pool.GetOrAdd(poolName, k => new LinkedList<TemplateEntry>());
		}

		private static void Scavenge()
		{
			// An entry returned at time t with a one-minute TimeToLive is kept by any sweep before
			// t+60s and removed by the first sweep after it, so with 60-second sweeps it can live
			// up to about two minutes.
			System.Reactive.Concurrency.Scheduler.AsPeriodic(ThreadPoolScheduler.Instance).SchedulePeriodic<object>(null, TimeSpan.FromSeconds(60), state =>
			{
				try
				{
					var now = DateTime.UtcNow;
					foreach (var kvp in _pool)
					{
						var list = kvp.Value;
						lock (list)
						{
							// TimeToLive is read at sweep time, so changing it also affects
							// entries already in the pool.
							list.Remove(t => t.TimeStamp + TimeToLive < now);
						}
					}
				}
				catch (Exception ex)
				{
					Umbrella.Logging.LogManager.GetLogger(typeof(DataTemplatePool)).Error("Error scavenging DataTemplatePool", ex);
				}
				return state;
			});
		}

		public DataTemplatePool()
		{
			Unloaded += DataTemplatePool_Unloaded;
			Loaded += DataTemplatePool_Loaded;

			HorizontalContentAlignment = HorizontalAlignment.Stretch;
			VerticalContentAlignment = VerticalAlignment.Stretch;
		}

		private void DataTemplatePool_Loaded(object sender, RoutedEventArgs e)
		{
			Content = Realize();
		}

		private void DataTemplatePool_Unloaded(object sender, RoutedEventArgs e)
		{
			var item = Content;
			// With pooling off the view is not stored but Content is still cleared, so the view is
			// dropped.
			if (item != null && IsPoolingEnabled)
			{
				var list = GetList(PoolName);
				lock (list)
				{
					list.AddLast(new TemplateEntry(item));
				}
			}
			Content = null;
		}
	}
}
