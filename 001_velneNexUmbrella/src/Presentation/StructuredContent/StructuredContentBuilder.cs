/*
 * Builds the live children of structured-content groups whose content comes from other forms.
 * SubFormGroup shows the content root of each sub-form that its builder emits. ListGroup keeps one
 * sub-form per list item and brings that set in line with each new item array passed to
 * AddItemFromList. Both groups pass the group's Enability stream to each sub-form through
 * SetEnability. They dispose those subscriptions when a sub-form is replaced or removed, or when
 * the group is disposed. ListGroup's update runs under a spin lock, so overlapping calls wait and
 * do not interleave their list edits.
 */
namespace velneNex.Umbrella.Presentation.StructuredContent.Builders
{
	using Builders;
	using Builder;
	using Light;
	using Fields;
	using Extensions;
	using Logging;
	using Microsoft.Practices.ServiceLocation;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;
	using System.Reactive.Threading.Tasks;
	using System.Threading;
	using System.Threading.Tasks;

	internal partial class StructuredContentBuilder : StructuredContentGroupBuilder, IStructuredContentBuilder
	{
		#region SubForm
		/// <summary>
		/// Each emission of SubFormSource replaces the group's children with a one-element array
		/// holding that sub-form's content root.
		/// </summary>
		private class SubFormGroup : ContentGroupBase
		{
			/// <summary>
			/// Holds the enability subscription for the current sub-form only; assigning a new
			/// Disposable disposes the previous one, so a replaced sub-form stops receiving
			/// enability changes.
			/// </summary>
			private readonly SerialDisposable _enabilitySubscription = new SerialDisposable();
			private readonly IDisposable _subscription;

			public SubFormGroup(StructuredContentSubFormBuilder builder, IEnumerable<StructuredContentContainerDefinition> containers)
				: base(builder, containers)
			{
				// Enability is checked on every emission, so a group without it never forwards
				// enability. Errors from Enability are ignored. An error from SubFormSource is
				// logged and ends this subscription.
				_subscription = builder.SubFormSource
					.Do(x =>
					{
						if (Enability != null)
						{
							_enabilitySubscription.Disposable = Enability.Subscribe(
								x.SetEnability,
								ex => { }
								);
						}
					})
					.Select(x => new[] { x.ContentRoot })
					.Subscribe(
						x => _childrenSource.OnNext(x),
						ex => this.Log().Error(ex)
					);
			}

			/// <summary>
			/// Stops forwarding enability and new sub-forms, then runs the base cleanup.
			/// </summary>
			public override void Dispose()
			{
				_enabilitySubscription.Dispose();
				_subscription.Dispose();
				base.Dispose();
			}
		}
		#endregion

		#region List
		private partial class ListGroup : ContentGroupBase
		{
			/// <summary>
			/// Disposes the main subscription, then every per-item enability subscription, and
			/// empties the map before the base cleanup.
			/// </summary>
			public override void Dispose()
			{
				_subscription.Dispose();
				foreach (var disposable in _enabilitySubscriptions)
				{
					disposable.Value.Dispose();
				}
				_enabilitySubscriptions.Clear();
				base.Dispose();
			}

			/// <summary>
			/// Reconciles the current items (sourceList) and their sub-form roots
			/// (subFormsContentList), which are kept index-parallel, with updated. It works in
			/// three passes: remove, add, reorder. It returns the roots in updated's order.
			/// </summary>
			private async Task<IContentFieldBase[]> AddItemFromList(object[] updated, CancellationToken ct)
			{
				// Spin lock on locked. CompareExchange turns 0 into 1 and returns 0, which ends
				// the loop. If another call holds the lock it returns 1, and this call yields and
				// retries.
				for (; ; )
				{
					if (Interlocked.CompareExchange(ref locked, 1, 0) != 1)
						break;
					await Task.Yield();
				}

				try
				{
					// Items of sourceList that are absent from updated are removed by index in
					// descending order, so lower indices stay valid. The removed sub-form's
					// enability subscription is disposed.
					var toRemove = sourceList.Except(updated);
					foreach (var index in toRemove.Select(x => sourceList.IndexOf(x)).OrderByDescending(x => x).ToArray())
					{
						var removedContent = subFormsContentList[index];
						sourceList.RemoveAt(index);
						subFormsContentList.RemoveAt(index);
						if (_enabilitySubscriptions.ContainsKey(removedContent))
						{
							var subscription = _enabilitySubscriptions[removedContent];
							_enabilitySubscriptions.Remove(removedContent);
							subscription.Dispose();
						}
					}

					// New items are taken in updated's order. Each is inserted at its index in
					// updated, and its sub-form root is inserted at the same position after
					// awaiting SubFormSelector.
					var toAdd = updated.Except(sourceList).ToArray();
					foreach (var itemToAdd in toAdd)
					{
						var position = updated.IndexOf(itemToAdd);
						sourceList.Insert(position, itemToAdd);
						var x = await builder.SubFormSelector(itemToAdd);
						subFormsContentList.Insert(position, x.ContentRoot);
						if (this.Enability != null)
						{
							var itemEnabilitySubscription = this.Enability.Subscribe(
								x.SetEnability,
								ex => { }
								);
							// Keyed by content root so the removal pass can find and dispose it.
							_enabilitySubscriptions[x.ContentRoot] = itemEnabilitySubscription;
						}
					}

					// At each index where sourceList differs from updated, the matching item and
					// its root are moved there in both lists. Example: [A,B,C] to [C,D,A].
					// Removing B gives [A,C]. Inserting D at 1 gives [A,D,C]. Moving C to 0 gives
					// [C,A,D]. Moving D to 1 gives [C,D,A].
					for (var i = 0; i < sourceList.Count; i++)
					{
						var j1 = sourceList[i];
						var j2 = updated[i];
						if (!j1.Equals(j2))
						{
							var index2 = sourceList.IndexOf(j2);
							var item2 = sourceList[index2];
							sourceList.RemoveAt(index2);
							sourceList.Insert(i, item2);

							var cotent2 = subFormsContentList[index2];
							subFormsContentList.RemoveAt(index2);
							subFormsContentList.Insert(i, cotent2);
						}
					}

					// Returns a new array, so later calls do not alter what the caller received.
					var result = subFormsContentList.ToArray();
					return result;
				}
				finally
				{
					// Releases the lock even when SubFormSelector or a list edit throws.
					locked = 0;
				}
			}
		}
		#endregion
	}
}
