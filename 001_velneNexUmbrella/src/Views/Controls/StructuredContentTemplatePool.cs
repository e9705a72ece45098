/*
 * Reuses views created from data templates. GenerateContentFromTemplate resolves a template
 * through DataTemplateLocator. When pooling is Enabled it takes the most recently released view
 * from a per-template list, otherwise it loads a fresh one, and either way it records which
 * template the view came from. The caller must register the view's container with SetParent before
 * calling ReleaseTemplateInstance, which detaches the view from that Panel, ContentControl or
 * ContentPresenter and appends it to the list with a timestamp. The lists live in a static
 * dictionary shared by every pool instance, and a static timer drops entries older than one minute
 * every 60 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Uno;
using Android.Views;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Views.Controls
{
	/// <summary>
	/// This class aims at optimizing memory consumption and performances 
	/// of template generation by reusing element whenever possible.
	/// </summary>
	internal class StructuredContentTemplatePool
	{
		readonly StructuredContentPresenter _owner;

        /// <summary>
        /// Must be set before GenerateContentFromTemplate, since GetDataTemplate calls it directly;
        /// any exception it throws is rethrown as a template-not-found error.
        /// </summary>
        public Func<string,DataTemplate> DataTemplateLocator
        {
            get; set;
        }

		public string TemplateRootName {
			// Constant prefix for every key in the shared dictionary, so all pool instances share
			// one list per template name.
			get { return "Global"; }
		}

		DataTemplate GetDataTemplate(string templateName)
		{
		    return DataTemplateLocator(templateName);
		}

		/// <summary>
		/// Shared by all instances and by the scavenger thread; keys have the form root;template,
		/// e.g. Global;ItemTemplate.
		/// </summary>
		static readonly Dictionary<string, TemplatePool> _instances = new Dictionary<string, TemplatePool>();

		static readonly TimeSpan TimeToLive = TimeSpan.FromMinutes(1);

		/// <summary>
		/// Maps each view handed out by this instance to its template name; releasing a view that
		/// is not in this map throws KeyNotFoundException.
		/// </summary>
		readonly Dictionary<View, string> _templateMap = new Dictionary<View, string>();
		/// <summary>
		/// Filled only by SetParent; a view released without an entry here makes
		/// ReleaseTemplateInstance throw.
		/// </summary>
		readonly Dictionary<View, View> _parentMap = new Dictionary<View, View>();

		public StructuredContentTemplatePool(StructuredContentPresenter owner)
		{
			_owner = owner;
		}

		/// <summary>
		/// Runs once per type, so the periodic scavenger is started a single time no matter how
		/// many pools are created.
		/// </summary>
		static StructuredContentTemplatePool()
		{
			Preload();
			Scavenge();
		}

		public bool Enabled { get; set; }

		TemplatePool GetList(string templateName)
		{
			// A new list has MinInstances 0, so the scavenger may empty it completely.
			lock (_instances)
			{
				return _instances.FindOrCreate(TemplateRootName + ";" + templateName, () => new TemplatePool(0, 1));
			}
		}

		public void ReleaseToPool()
		{
			// Copies the keys first because ReleaseTemplateInstance removes entries from
			// _templateMap during the loop.
			foreach (var child in _templateMap.Keys.ToArray())
			{
				ReleaseTemplateInstance(child);
			}
		}

		public IFrameworkElement GenerateContentFromTemplate(string templateName)
		{
			DataTemplate dataTemplate;
			try
			{
				dataTemplate = GetDataTemplate(templateName);
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("Template \"{0}\" not found.".InvariantCultureFormat(templateName), ex);
			}

			if (dataTemplate == null)
			{
                throw new InvalidOperationException("Entry in templates x:Key=\"{0}\" must be a <DataTemplate />."
				.InvariantCultureFormat(templateName));
			}

			View element = null;

			// The list is fetched even when pooling is off so that the active count is still kept.
			var list = GetList(templateName);
			if (Enabled)
			{
				// Locked because the scavenger trims the same linked list from a thread-pool
				// thread.
				lock (list.Instances)
				{
					if (list.Instances.Count > 0)
					{
						// Takes from the tail, which holds the most recently released view, and
						// leaves older entries at the head for the scavenger.
						element = list.Instances.Last.Value.Element;
						list.Instances.RemoveLast();
					}
				}

				if (element == null)
				{
					element = CreateTemplateInstance(templateName, dataTemplate);
				}
			}
			else
			{
				element = CreateTemplateInstance(templateName, dataTemplate);
			}

			// Counted as active whether the view was reused or newly created.
			list.IncrementActiveInstances();

			_templateMap[element] = templateName;

			// Returns null if the loaded View does not implement IFrameworkElement.
			return element as IFrameworkElement;
		}

		static View CreateTemplateInstance(string templateName, DataTemplate dataTemplate)
		{
			var element = dataTemplate.LoadContent();
			if (element == null)
			{
				throw new InvalidOperationException("Content of template x:Key=\"{0}\" is empty or its root is not a '{1}'."
				.InvariantCultureFormat(templateName, typeof(View).Name));
			}
			return element;
		}

		public void ReleaseTemplateInstance(View element)
		{
			// When pooling is off the view stays mapped and attached to its parent.
			if (Enabled)
			{
				var list = GetList(_templateMap[element]);

				_templateMap.Remove(element);

				View parent = _parentMap.GetValueOrDefault(element);
				if (parent != null)
				{
					_parentMap.Remove(element);

					// Detaching means a reused view has no parent when it is handed out again; any
					// other parent type is rejected.
					if (parent is Panel)
					{
						((Panel)parent).Children.Remove(element);
					}
					else if (parent is ContentControl)
					{
						((ContentControl)parent).Content = null;
					}
					else if (parent is ContentPresenter)
					{
						((ContentPresenter)parent).Content = null;
					}
					else
					{
						throw new Exception("Unknown parent");
					}

				}
				else
				{
					throw new Exception("Control has no parent");
				}

				lock (list.Instances)
				{
					// New entries go to the tail with the current UTC time, which keeps the list
					// ordered from oldest to newest.
					list.Instances.AddLast(new TemplateEntry(element));
				}

				list.DecreaseActiveInstances();
			}
		}

		/// <summary>
		/// Pairs a pooled view with the UTC time it was released; the scavenger uses this time for
		/// its age check.
		/// </summary>
		class TemplateEntry
		{
			public TemplateEntry(View element)
			{
				TimeStamp = DateTime.UtcNow;
				Element = element;
			}

			public DateTime TimeStamp { get; private set; }

			public View Element {get; }
		}

		/// <summary>
		/// Per-template store of idle views plus counters of the views currently handed out.
		/// </summary>
		class TemplatePool
		{
			public LinkedList<TemplateEntry> Instances { get; } = new LinkedList<TemplateEntry>();
			readonly int _createPerCycle;

			public TemplatePool(int min = 0, int createPerCycle = 1)
			{
				this.MinInstances = min;
				_createPerCycle = createPerCycle;
			}

			public int ActiveInstances { get; private set; }
			public int MaxActiveInstances { get; private set; }
			public int MinInstances { get; }

			internal void DecreaseActiveInstances()
			{
				ActiveInstances--;
			}

			internal void IncrementActiveInstances()
			{
				ActiveInstances++;
				// Records the highest number of views handed out at the same time.
				MaxActiveInstances = Math.Max(MaxActiveInstances, ActiveInstances);
			}
		}

		static void Preload()
		{
		}

		static void Scavenge()
		{
			ThreadPoolScheduler.Instance
				.AsPeriodic()
				.SchedulePeriodic<object>(null, TimeSpan.FromSeconds(60), state =>
				{
					try
					{
						WriteUsageStats();

						// Collect the pooled elements that are older than the time to live.
						var ttl = DateTime.UtcNow - TimeToLive;

						lock (_instances)
						foreach (var it in _instances)
						{
							var list = it.Value;

							var count = list.Instances.Count;
							var countterm = count + list.ActiveInstances;

							if (countterm > list.MinInstances)
							{
								lock (list.Instances)
								{
									// With 3 idle views, 2 active views and MinInstances 0, up to
									// 5 removals are tried, but the loop stops at the first entry
									// younger than one minute or when the list is empty.
									var howManyToDispose = countterm - list.MinInstances;

									for (int i = 0; i < howManyToDispose; i++)
									{
										var entityNode = list.Instances.First;
										if (entityNode == null || entityNode.Value.TimeStamp > ttl)
										{
											break;
										}

										entityNode = entityNode.Next;
										list.Instances.RemoveFirst();
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Exceptions are caught and logged here rather than escaping the periodic
						// callback.
						typeof(StructuredContentTemplatePool).Log().Error("Error scavenging DataTemplatePool", ex);
					}
					return state;
				});
		}

		static void WriteUsageStats()
		{
		}

		/// <summary>
		/// The cast assumes the item is a View, which holds for the items
		/// GenerateContentFromTemplate returns.
		/// </summary>
		internal void SetParent(IFrameworkElement pooledItem, View parent)
		{
			_parentMap[(View)(object)pooledItem] = parent;
		}
	}
}
