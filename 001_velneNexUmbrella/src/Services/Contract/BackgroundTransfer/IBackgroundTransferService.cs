/*
 * Contract of the service that queues transfers by scope: it creates items, queries the queue with
 * expressions matched against items, observes each item of a scope and gives per-scope counts.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
	/// <summary>
	/// Queues downloads and uploads by scope and tells their states.
	/// </summary>
	public interface IBackgroundTransferService
	{
		IBackgroundTransferItem Create(string scope, string uri);

		IAsyncValue<IEnumerable<IBackgroundTransferItemStatusObservable>> GetQueue(string scope, Expression<Func<IBackgroundTransferItem, bool>> equalityComparer, int page, int perPage, IScheduler scheduler);

		IAsyncValue<bool> IsInQueue(string scope, Expression<Func<IBackgroundTransferItem, bool>> equalityComparer, IScheduler scheduler);

		/// <summary>
		/// Pairs each given item with a bool, obtained from the expression that
		/// equalityComparerFactory builds for that item.
		/// </summary>
		IAsyncValue<IEnumerable<KeyValuePair<T, bool>>> AreInQueue<T>(string scope, IEnumerable<T> items, Func<T, Expression<Func<IBackgroundTransferItem, bool>>> equalityComparerFactory, IScheduler scheduler);

		IAsyncValue<int> CanEnqueue(IScheduler scheduler, int count = 1);

		/// <summary>
		/// Each element is the status observable of one item of the scope, which also exposes that
		/// item through its Item property.
		/// </summary>
		IObservable<IBackgroundTransferItemStatusObservable> ObserveScope(string scope);

		IAsyncValue<Unit> Start(IScheduler scheduler);

		IBackgroundTransferStats GetStats(string scope, IScheduler notifyPropertyChangedScheduler);
	}
}
