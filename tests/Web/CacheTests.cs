/*
 * These tests check the query cache policies, shared entity queries, cache transactions and the
 * two cache services against a local HTTP server. Each response's body holds the hit count for its
 * path, so a body shows which request produced it and the hit count shows whether the server was
 * reached. The constructor registers the serializer, schedulers, an isolated-storage stream cache
 * as the default ICacheService and a weak-reference memory cache under the entity cache name.
 * Dispose clears the stream cache, because its entries outlive any single instance.
 */
extern alias CommonServiceLocator;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Patterns.Serialization;
using velneNex.Umbrella.Phone.Utilities;
using velneNex.Umbrella.Web.Cache;
using velneNex.Umbrella.Web.Query;
using velneNex.Umbrella.Web.Query.Cache;
using Xunit;

namespace velneNex.Umbrella.Tests.Web
{
	public class CacheTests : IDisposable
	{
		private class Repository : IRepository
		{
			public Uri BaseUri { get; set; }
			public CommonServiceLocator::Microsoft.Practices.ServiceLocation.IServiceLocator ServiceLocator { get; set; }
		}

		private readonly LocalServer _server;
		private readonly Repository _repository;
		private readonly HashedIsoStoreCache _streams = new HashedIsoStoreCache(new IsolatedStorageService(), Scheduler.Default, scavengingEnabled: false);

		public CacheTests()
		{
			TestApp.Setup();
			// The handler refers to _server, which is assigned by the time any request arrives.
			// "/slow" waits 300 ms so concurrent queries overlap, every reply allows caching for
			// 300 seconds, and "/accepted" answers 202.
			_server = new LocalServer(async (context, body) =>
			{
				var path = context.Request.Url.AbsolutePath;
				if (path == "/slow")
				{
					await Task.Delay(300);
				}
				context.Response.Headers["Cache-Control"] = "public, max-age=300";
				await LocalServer.Write(context, "{\"Name\":\"" + _server.Hits(path) + "\"}", path == "/accepted" ? 202 : 200);
			});

			var locator = new UnityLocator(new UnityContainer());
			locator.Container.RegisterInstance<ISerializer>(new JsonSerializer());
			locator.Container.RegisterInstance<ISchedulers>(TestApp.Context.GetInstance<ISchedulers>());
			locator.Container.RegisterInstance<ICacheService>(_streams);
			locator.Container.RegisterInstance<ICacheService>(EntityCache.CacheServiceName, new WeakReferenceMemoryCache(Scheduler.Default, Scheduler.Default, Scheduler.Default));
			locator.Container.RegisterInstance<IQueryCoordinator>(new QueryCoordinator());
			locator.Container.RegisterInstance<IQueryBuilderFactory>(new QueryBuilderFactory(locator, Scheduler.Default));
			_repository = new Repository { BaseUri = new Uri(_server.Root), ServiceLocator = locator };
		}

		public void Dispose()
		{
			_server.Dispose();
			_streams.ClearCache();
		}

		/// <summary>
		/// Each query is cached under the given policy with a five-minute expiry.
		/// </summary>
		private ICachedQuery Query(string path, CachePolicy policy) => _repository.Get().AppendPath(path).Execute().Cache(policy, TimeSpan.FromMinutes(5));

		private async Task<string> Read(string path, CachePolicy policy)
		{
			// DefaultIfEmpty turns a query that yields nothing, such as a CacheOnly miss, into
			// null.
			var response = await Query(path, policy).DefaultIfEmpty();
			return response == null ? null : new StreamReader(response.Stream).ReadToEnd();
		}

		/// <summary>
		/// Cache writes can finish after the response is returned, so this polls CacheOnly up to
		/// 100 times, 20 ms apart, until the expected body is stored.
		/// </summary>
		private async Task UntilCached(string path, string body)
		{
			for (var i = 0; i < 100 && await Read(path, CachePolicy.CacheOnly) != body; i++)
			{
				await Task.Delay(20);
			}
		}

		[Fact]
		public async Task Each_policy_reads_the_cache_and_the_server_as_it_says()
		{
			Assert.Null(await Read("p", CachePolicy.CacheOnly));
			// On a miss, CacheThenRefresh goes to the server, which gives hit 1. The next read is
			// served from the cache, so the hit count stays at 1.
			Assert.Equal("{\"Name\":\"1\"}", await Read("p", CachePolicy.CacheThenRefresh));
			await UntilCached("p", "{\"Name\":\"1\"}");
			Assert.Equal("{\"Name\":\"1\"}", await Read("p", CachePolicy.CacheThenRefresh));
			Assert.Equal(1, _server.Hits("/p"));

			// CacheAndRefresh causes hit 2, and the cache is then updated to the body "2".
			await Read("p", CachePolicy.CacheAndRefresh);
			await UntilCached("p", "{\"Name\":\"2\"}");
			Assert.Equal(2, _server.Hits("/p"));

			// NoCache always fetches, which gives "3". Discard yields nothing and removes the
			// entry without a server hit, so the count stays at 3.
			Assert.Equal("{\"Name\":\"3\"}", await Read("p", CachePolicy.NoCache));
			Assert.Null(await Read("p", CachePolicy.Discard));
			Assert.Null(await Read("p", CachePolicy.CacheOnly));
			Assert.Equal(3, _server.Hits("/p"));

			// A 202 response is cached with its status code kept.
			await Read("accepted", CachePolicy.NoCache);
			await UntilCached("accepted", "{\"Name\":\"1\"}");
			Assert.Equal(HttpStatusCode.Accepted, (await Query("accepted", CachePolicy.CacheOnly)).StatusCode);
		}

		[Fact]
		public async Task Identical_entity_queries_share_one_request()
		{
			// Cache() makes both subscribers share one result: the same Item instance and a single
			// hit on "/slow".
			var entity = Query("slow", CachePolicy.CacheThenRefresh).ToEntity<QueryTests.Item>().Cache();
			var first = entity.FirstAsync().ToTask();
			var second = entity.FirstAsync().ToTask();

			Assert.Same(await first, await second);
			Assert.Equal(1, _server.Hits("/slow"));
			Assert.True(DateTimeOffset.UtcNow - EntityCache<QueryTests.Item>.GetCreationTime(await first) < TimeSpan.FromMinutes(1));
		}

		[Fact]
		public async Task A_transaction_sets_the_policy_of_the_queries_made_inside_it()
		{
			await Read("t", CachePolicy.NoCache);
			await UntilCached("t", "{\"Name\":\"1\"}");

			Task<QueryResponse> inside;
			// The query is created inside the transaction and awaited after it. NoCache overrides
			// the query's own CacheThenRefresh, so the server is hit again.
			using (new QueryCacheTransaction(CachePolicy.NoCache, TimeSpan.FromMinutes(1)))
			{
				inside = Query("t", CachePolicy.CacheThenRefresh).ToTask();
			}
			await inside;
			Assert.Equal(2, _server.Hits("/t"));

			// Outside any transaction CacheThenRefresh finds the entry, so the count stays at 2.
			await Query("t", CachePolicy.CacheThenRefresh);
			Assert.Equal(2, _server.Hits("/t"));

			// Inherit leaves the query's own policy in force, so it is still served from the
			// cache.
			using (new QueryCacheTransaction(CachePolicy.Inherit, TimeSpan.FromMinutes(1)))
			{
				inside = Query("t", CachePolicy.CacheThenRefresh).ToTask();
			}
			await inside;
			Assert.Equal(2, _server.Hits("/t"));
			// max-age=300 gives five minutes; no-cache gives no max age.
			Assert.Equal(TimeSpan.FromMinutes(5), new[] { new CacheMetadata("Cache-Control", "public, max-age=300") }.GetItemHttpMaxAge());
			Assert.Null(new[] { new CacheMetadata("Cache-Control", "no-cache") }.GetItemHttpMaxAge());
		}

		[Fact]
		public async Task The_caches_store_read_remove_and_expire_their_entries()
		{
			ICacheService memory = new WeakReferenceMemoryCache(Scheduler.Default, Scheduler.Default, Scheduler.Default);
			var item = new QueryTests.Item { Name = "kept" };
			// The memory cache returns the same instance that was stored.
			await memory.AddItemAsync("k", item, TimeSpan.FromMinutes(1));
			Assert.Same(item, (await memory.GetItem<QueryTests.Item>("k")).Value);
			await memory.RemoveItemAsync("k");
			Assert.Null(await memory.GetItem<QueryTests.Item>("k").DefaultIfEmpty());

			ICacheService streams = _streams;
			var key = _server.Root + "stored";
			await streams.AddStreamAsync(key, new MemoryStream(Encoding.UTF8.GetBytes("body")), TimeSpan.FromMinutes(1), new[] { new CacheMetadata("ETag", "1") });
			// A new instance reads the entry written by another one, so stream entries and their
			// metadata persist in isolated storage.
			ICacheService reopened = new HashedIsoStoreCache(new IsolatedStorageService(), Scheduler.Default, scavengingEnabled: false);
			var stored = await reopened.GetStream(key);
			Assert.Equal("body", new StreamReader(stored.Value).ReadToEnd());
			Assert.Equal("1", stored.Metadata.Single().Value);

			// Overwriting with a zero lifetime makes the entry expired, so Scavenge removes it and
			// a fresh instance finds nothing.
			await streams.AddStreamAsync(key, new MemoryStream(new byte[1]), TimeSpan.Zero);
			await reopened.Scavenge();
			Assert.Null(await ((ICacheService)new HashedIsoStoreCache(new IsolatedStorageService(), Scheduler.Default, false)).GetStream(key).DefaultIfEmpty());
		}
	}
}
