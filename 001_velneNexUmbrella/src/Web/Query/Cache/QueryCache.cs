using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Net;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Web.Cache;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using Microsoft.Practices.ServiceLocation;

namespace velneNex.Umbrella.Web.Query.Cache
{
	public class QueryCache : ICachedQuery
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(QueryCache));
		private readonly CachePolicy _defaultCachePolicy;
		private Uri _uri;
		private List<string> _ignoredQueryParameters = new List<string>();
		private List<Func<IQuery, string, string>> _customKeySelectors = new List<Func<IQuery, string, string>>();
		private List<CacheMetadata> _newMetadata = new List<CacheMetadata>();

		/// <inheritdoc />
		public TimeSpan? MaximumTimeToLive { get; }

		/// <summary>
		/// The wrapped original query.
		/// </summary>
		public IQuery SourceQuery { get; private set; }

		/// <summary>
		/// The default entry TTL.
		/// </summary>
		public TimeSpan DefaultTimeToLive { get; private set; }

		/// <summary>
		/// The <see cref="ICacheService"/> to use with this query.
		/// </summary>
		public ICacheService CacheService { get; private set; }

		/// <summary>
		/// The schedulers to use in conjonction with this query.
		/// </summary>
		public ISchedulers Schedulers { get; private set; }
		
		/// <inheritdoc />
		public Uri Uri
		{
			get
			{
				return Lazy.Get(
					ref _uri,
					() =>
					{
						var key = SourceQuery.Uri.OriginalString;

						// Remove the ignored parameters from the Uri
						if (_ignoredQueryParameters.Any())
						{
							var query = SourceQuery
								.Uri
								.Query
								.Split(new[] { '?', '&' }, StringSplitOptions.RemoveEmptyEntries)
								.Select(p =>
								{
									var parts = p.Split(new[] { '=' });
									return new { Param = Uri.UnescapeDataString(parts[0]), Value = Uri.UnescapeDataString(p) };
								})
								.Where(k => !_ignoredQueryParameters.Contains(k.Param))
								.Select(k => k.Value)
								.ToArray()
								;

							key = SourceQuery.Uri.AbsoluteUri.Split(new[] { '?' }).FirstOrDefault() + "?" + string.Join("&", query);
						}

						// Apply custom rules to build the key
						if (_customKeySelectors.Any())
						{
							key = _customKeySelectors.Aggregate(key, (seed, selector) => selector(SourceQuery, seed));
						}

						return new Uri(key);
					}
				);
			}
		}

		public QueryCache(IQuery query, TimeSpan timeToLive, CachePolicy defaultCachePolicy = CachePolicy.CacheAndRefresh)
		{
			SourceQuery = query;
			DefaultTimeToLive = timeToLive;
			_defaultCachePolicy = defaultCachePolicy;
			Schedulers = ServiceLocator.GetInstance<ISchedulers>();
			CacheService = ServiceLocator.GetInstance<ICacheService>();
		}
		
		/// <inheritdoc />
		public IDisposable Subscribe(IObserver<QueryResponse> observer)
		{
			var policy = QueryCacheTransaction.Current.SelectOrDefault(a => (CachePolicy?)a.Policy) ?? _defaultCachePolicy;
			switch (policy == CachePolicy.Inherit ? _defaultCachePolicy : policy)
			{
				case CachePolicy.Inherit:
				case CachePolicy.CacheAndRefresh:
					return CacheAndRefreshPolicy(observer);

				case CachePolicy.CacheOnly:
					return CacheOnly(observer);

				case CachePolicy.CacheThenRefresh:
					return CacheThenRefreshPolicy(observer);

				case CachePolicy.NoCache:
					return NoCachePolicy(observer);

				case CachePolicy.Discard:
					return DiscardPolicy(observer);

				default:
					return CacheAndRefreshPolicy(observer);	// Default to "fastest" response
			}
		}

		private IDisposable DiscardPolicy(IObserver<QueryResponse> observer)
		{
			var removeRequest = CacheService.RemoveItemAsync(Uri.ToString());

			// Log the execution
			if (_log.IsDebugEnabled)
			{
				removeRequest = removeRequest.Do(_ => _log.DebugFormat("CACHE_DISCARD: {0}", Uri)).AsAsyncValue();
			}

			return removeRequest
				.SelectMany(_ => AsyncValue.Empty<QueryResponse>(Schedulers.ThreadPool))
				.NormalizeCacheQueryEmptyObservable(Schedulers.ThreadPool)
				.Subscribe(observer);
		}

		private IDisposable NoCachePolicy(IObserver<QueryResponse> observer)
		{
			var request = FetchOriginalResponse(false);

			// Log the execution
			if (_log.IsDebugEnabled)
			{
				request = request.Do(_ => _log.DebugFormat("CACHE_BYPASS: {0}", Uri));
			}

			return request.Subscribe(observer);
		}

		/// <summary>
		/// Returns the cached response if any, with a fallback to the real execution result if the cached one is empty.
		/// </summary>
		private IDisposable CacheThenRefreshPolicy(IObserver<QueryResponse> observer)
		{
			return FetchCacheResponse("CACHE_THEN_REFRESH")
				.WhenEmpty(() => FetchOriginalResponse(false))
				.Take(1)
				.Subscribe(observer);
		}

		private IDisposable CacheOnly(IObserver<QueryResponse> observer)
		{
			return FetchCacheResponse("CACHE_ONLY")
				.NormalizeCacheQueryEmptyObservable(Schedulers.ThreadPool)
				.Subscribe(observer);
		}

		/// <summary>
		/// Returns the cached response as fast as possible (even if its empty), and if empty returns the first of the two responses
		/// received (the cached one or the original server response).
		/// </summary>
		private IDisposable CacheAndRefreshPolicy(IObserver<QueryResponse> observer)
		{
			var cache = FetchCacheResponse("CACHE_AND_REFRESH")
				.Materialize()
				.StartWith(async () => null, Schedulers.ThreadPool)
				.Take(2)
				.Concat(Observable.Never<Notification<QueryResponse>>());

			var original = FetchOriginalResponse(true)
				.Materialize()
				.StartWith(async () => null, Schedulers.ThreadPool)
				.Take(2)
				.Concat(Observable.Never<Notification<QueryResponse>>());

			var query = cache
				.CombineLatest(original, ProcessCacheAndRefreshResponse)
				.Where(n => n != null)
				.Dematerialize()
				.Take(1);

			// Log the execution
			if (_log.IsDebugEnabled)
			{
				var gotResponse = false;
				query = query
					.Do(_ => gotResponse = true)
					.Finally(() => {
						if (!gotResponse)
						{
							_log.DebugFormat("CACHE_AND_REFRESH_COMPLETED: {0}", Uri);
						}
					});
			}

			return query.Subscribe(observer);
		}

		/// <summary>
		/// Process responses received on the cache and on the original request
		/// </summary>
		/// <param name="cache">Notification of the cached response</param>
		/// <param name="original">Notification of the original response</param>
		private Notification<QueryResponse> ProcessCacheAndRefreshResponse(Notification<QueryResponse> cache, Notification<QueryResponse> original)
		{
			// The policy is to on the following rules :
			// 1/ On COMPLETE,  return first DATA and ignore next
			// 2/ On ERROR, just wait for next value (don't return the error)
			// 3/ On DATA, return first COMPLETE or DATA and ignore next
			// 4/ If both are ERROR, return any

			var visitors = new[]
			{
				new[] { (Notification<QueryResponse>)null				, (Notification<QueryResponse>)null				, original                              , (Notification<QueryResponse>)null		},
				new[] { (Notification<QueryResponse>)null				, cache							                , original                              , original				},
				new[] { cache							                , cache							                , original                              , cache					},
				new[] { (Notification<QueryResponse>)null				, cache							                , original                              , original				}
			}; 

			return visitors[GetNotificationRank(cache)][GetNotificationRank(original)];
		}

		private static int GetNotificationRank<T>(Notification<T> notification)
		{
			if (notification == null)
			{
				return 0;
			}

			switch (notification.Kind)
			{
				case NotificationKind.OnCompleted:
					return 1;
				case NotificationKind.OnNext:
					return 2;
				case NotificationKind.OnError:
					return 3;

				default:
					return 0;
			}
		}

		private IObservable<QueryResponse> FetchCacheResponse(string debugText)
		{
			var currentTransaction = QueryCacheTransaction.Current;
			var ttl = currentTransaction.SelectOrDefault(a => a.TimeToLive);

			// If MaximumAge is set, MaximumAge must be "embedded" in TimeToLive.
			// as MaximumAge is considered as an extra rule to validate the cache entry.
			if (MaximumTimeToLive != null && ttl > MaximumTimeToLive.Value)
			{
				ttl = MaximumTimeToLive;
			}

			return FetchCacheResponse(debugText, ttl);
		}

		private IObservable<QueryResponse> FetchCacheResponse(string debugText, TimeSpan? ttl)
		{
			var currentTransaction = QueryCacheTransaction.Current;
			IObservable<QueryResponse> response = CacheService
				.GetStream(Uri.ToString())
				.Where(item =>
				{
					// Trying to figure if the cache item is still valid
					var creationTime = item.CreationDate;

					if (ttl == null)
					{
						var date = item.Metadata.GetItemHttpDate();
						var maxAge = item.Metadata.GetItemHttpMaxAge();
						var expires = item.Metadata.GetItemHttpExpires();

						if (date != null && maxAge != null)
						{
							ttl = maxAge;
							creationTime = date.Value;
						}
						else if (date != null && expires != null)
						{
							creationTime = date.Value;
							ttl = expires.Value.Subtract(creationTime);
						}
						else
						{
							// If we don't have a known behavior, we fallback to the default TimeToLive
							ttl = DefaultTimeToLive;
						}
					}

					return (Schedulers.ThreadPool.Now - creationTime) < ttl;
				})
				.Select(item =>
				{
					var code = 200;
					var headers = new Dictionary<string, IEnumerable<string>>();
					
					item.Metadata.GroupBy(m => m.Key).ForEach(g =>
					{
						// This is an internal metadata, so we get the code.
						// Should allow to return code other than 200 from the cache
						// during offline, as the initial response is saved in the cache. 
						if (g.Key.Equals("X-Umbrella-HttpStatusCode"))
						{
							int.TryParse(g.FirstOrDefault().Value, out code);
							return;
						}

						headers.Add(g.Key, g.Select(p => p.Value).ToArray());
					});

					// Add the original creation time as a new metadata
					headers.Add("X-Umbrella-CreationTime", new[] { item.CreationDate.ToString("o") });

					return new QueryResponse((HttpStatusCode)code, headers, item.Value, null);
				});

			// Log the execution
			if (_log.IsDebugEnabled)
			{
				var gotResponse = false;
				response = response
					.Do(
						q =>
						{
							var creationTime = q.CreationTime;
							var age = ttl - (Schedulers.ThreadPool.Now - creationTime);
							
							_log.DebugFormat("{0}_HIT: {1} (TTL: {2}, in transaction: {3}, Creation: {4}, time left: {5})", debugText, Uri, ttl, currentTransaction != null, creationTime, age);
							gotResponse = true;
						},
						() =>
						{
							if (!gotResponse)
							{
								_log.DebugFormat("{0}_MISS: {1} (TTL: {2}, in transaction: {3})", debugText, Uri, ttl, currentTransaction != null);
							}
						});
			}

			return response;
		}

		/// <summary>
		/// Executes the original query and stores its response in the cache.
		/// </summary>
		private IObservable<QueryResponse> FetchOriginalResponse(bool keepRunning)
		{
			return Observable.Create<QueryResponse>(
				observer =>
				{
					var subscription = SourceQuery
						.ObserveOn(Schedulers.ThreadPool)
						.SelectMany(r => ProcessResponse(r))
						.Take(1)
						.Subscribe(observer);

					return keepRunning
						? Actions.Null.ToDisposable()
						: subscription
						;
				}
			);
		}

		private IAsyncValue<QueryResponse> ProcessResponse(QueryResponse response)
		{
			return AsyncValue.FromAsync(
				async () =>
				{
					_newMetadata.ForEach(m => response.Headers[m.Key] = new[]{ m.Value });

					var metadata = response.Headers.Keys
						.SelectMany(k => response.Headers[k].Select(h => new CacheMetadata(k, h)))
						.Concat(new CacheMetadata("X-Umbrella-HttpStatusCode", ((int)response.StatusCode).ToStringInvariant()))
						.ToArray();

					response.Headers.Add("X-Umbrella-CreationTime", new[] { DateTime.UtcNow.ToString("o") });

					byte[] cacheStreamBytes;
					try
					{
						cacheStreamBytes = await response.Stream.ReadBytesAsync();
					}
					catch
					{
						response.Dispose();
						throw;
					}

					// To prevent "The type of object being disposed must implement System.IDisposable or be convertible to System.IDisposable.", we
					// keep a reference to the disposable in a local object.
					MemoryStream cacheStream = new MemoryStream(cacheStreamBytes, writable: false);
					CacheService
						.AddStreamAsync(Uri.ToString(), cacheStream, TimeSpan.FromDays(7), metadata)
						.Finally(cacheStream.Dispose)	// If the async add takes more time than the content is allowed available by the cache, we wont be able to read it.
						.Subscribe(
							Actions<Unit>.Null,
							ex => this.Log().Error("Failed to write entry in the cache", ex),
							() =>
							{
								if (_log.IsDebugEnabled)
								{
									_log.DebugFormat("CACHE_ADD: {0}", Uri);
								}
							}
						);

					response.Dispose();

					return new QueryResponse(response.StatusCode, response.Headers, new MemoryStream(cacheStreamBytes, writable: false), Actions.Null);
				},
				Schedulers.ThreadPool
			);
		}

		public IServiceLocator ServiceLocator
		{
			get { return SourceQuery.ServiceLocator; }
		}
	}
}
