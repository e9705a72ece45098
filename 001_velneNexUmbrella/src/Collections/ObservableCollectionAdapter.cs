/*
 * Keeps a collection of source items and an observable collection of converted items in step by
 * handling change events on either side, converting with To and From. Both handlers run their work
 * through Update. Its flag drops nested calls, so an edit mirrored to the other side does not
 * bounce back.
 */
using velneNex.Umbrella.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
namespace velneNex.Umbrella.Collections
{
	public class ObservableCollectionAdapter<TSource, TTarget>
	{
		public ICollection<TSource> SourceItems
		{
			get;
			private set;
		}
		public ObservableCollection<TTarget> TargetItems
		{
			get;
			private set;
		}
		public Func<TSource, TTarget> To
		{
			get;
			private set;
		}
		public Func<TTarget, TSource> From
		{
			get;
			private set;
		}
		public bool IsUpdating
		{
			get;
			private set;
		}
		protected virtual void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			this.Update(delegate
			{
				// Mirrors OnTargetCollectionChanged: removed sources, and those a Replace takes out, are
				// converted and removed from TargetItems; added ones, and those a Replace puts in, are
				// converted and appended. A Move leaves TargetItems as it is, and a Reset clears it.
				if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
				{
					IEnumerable<TTarget> targets = Enumerable.Select<TSource, TTarget>(Enumerable.Cast<TSource>(e.OldItems), this.To);

					targets.ForEach(delegate(TTarget x)
					{
						this.TargetItems.Remove(x);
					});
				}
				if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
				{
					Enumerable.Select<TSource, TTarget>(Enumerable.Cast<TSource>(e.NewItems), this.To).ForEach(new Action<TTarget>(this.TargetItems.Add));
				}
				else if (e.Action == NotifyCollectionChangedAction.Reset)
				{
					this.TargetItems.Clear();
				}
			});
		}
		protected virtual void OnTargetCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			this.Update(delegate
			{
				// Removed targets, and those a Replace takes out, are converted and removed from
				// SourceItems; added ones, and those a Replace puts in, are converted and appended.
				// A Move leaves SourceItems as it is, and a Reset clears it.
				if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
				{
					IEnumerable<TSource> sources = Enumerable.Select<TTarget, TSource>(Enumerable.Cast<TTarget>(e.OldItems), this.From);
					sources.ForEach(delegate(TSource x)
					{
						this.SourceItems.Remove(x);
					});
				}
				if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
				{
					Enumerable.Select<TTarget, TSource>(Enumerable.Cast<TTarget>(e.NewItems), this.From).ForEach(new Action<TSource>(this.SourceItems.Add));
				}
				else if (e.Action == NotifyCollectionChangedAction.Reset)
				{
					this.SourceItems.Clear();
				}
			});
		}
		protected virtual void Update(Action action)
		{
			if (this.IsUpdating)
			{
				return;
			}
			// The flag is reset in finally so a throwing action does not leave later updates
			// ignored.
			this.IsUpdating = true;
			try
			{
				action();
			}
			finally
			{
				this.IsUpdating = false;
			}
		}
	}
}
