/*
 * These tests check that the query builder produces the expected URI, headers and form body, and
 * that executed queries reach a local server and return its response. The server echoes the HTTP
 * method as the Name field with status 201 and adds an X-Reply header. Paths ending in "/empty"
 * get 204 with no body. The server records each request, so the last test can compare what was
 * sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using velneNex.Umbrella.Patterns.Serialization;
using velneNex.Umbrella.Web.Query;
using Xunit;

namespace velneNex.Umbrella.Tests.Web
{
	public class QueryTests : IDisposable
	{
		public class Item
		{
			public string Name { get; set; }
		}

		private readonly LocalServer _server = new LocalServer(async (context, body) =>
		{
			context.Response.Headers["X-Reply"] = "yes";
			if (context.Request.Url.AbsolutePath.EndsWith("/empty"))
			{
				context.Response.StatusCode = 204;
				return;
			}
			await LocalServer.Write(context, "{\"Name\":\"" + context.Request.HttpMethod + "\"}", 201);
		});

		private readonly IQueryBuilderFactory _factory;

		public QueryTests()
		{
			var locator = new UnityLocator(new UnityContainer());
			locator.Container.RegisterInstance<ISerializer>(new JsonSerializer());
			_factory = new QueryBuilderFactory(locator, Scheduler.Default);
		}

		public void Dispose() => _server.Dispose();

		[Fact]
		public void The_builder_makes_the_uri_the_headers_and_the_form_body()
		{
			var builder = _factory.Get(new Uri(_server.Root + "api")).AppendPath("/items").Param("b", "2").Param("a", "1 2");
			// Parameters come out sorted by name and the space is encoded as %20, even though "b"
			// was added first.
			Assert.Equal(_server.Root + "api/items?a=1%202&b=2", builder.Uri.AbsoluteUri);
			// AllowDuplicateParameters is static, so it is reset right away to keep other queries
			// from being affected.
			QueryExecutionExtensions.AllowDuplicateParameters = true;
			var repeated = _factory.Get(new Uri(_server.Root + "api")).Param("a", "1").Param("a", "2");
			QueryExecutionExtensions.AllowDuplicateParameters = false;
			Assert.Equal(_server.Root + "api?a=1&a=2", repeated.Uri.AbsoluteUri);

			builder.Header("X-Test", "1");
			// Adding the same header twice throws.
			Assert.Throws<InvalidOperationException>(() => builder.Header("X-Test", "1"));
			// AppendPath on a URI that already has a query string is not supported.
			Assert.Throws<NotSupportedException>(() => _factory.Get(new Uri(_server.Root + "api?x=1")).AppendPath("/items"));

			var form = _factory.Post(new Uri(_server.Root + "api"), null, "application/x-www-form-urlencoded").PayloadParam("b", "2").PayloadParam("a", "1");
			// Form payload parameters are also sorted by name.
			Assert.Equal("a=1&b=2", new StreamReader(form.GetRequestStream()).ReadToEnd());
			// Payload parameters cannot be combined with an explicit body stream; asking for the
			// request stream throws.
			Assert.Throws<InvalidOperationException>(() => _factory.Post(new Uri(_server.Root), new MemoryStream(), null).PayloadParam("a", "1").GetRequestStream());
		}

		[Fact]
		public async Task A_query_sends_its_method_headers_and_body_and_gives_the_response()
		{
			using (var response = await _factory.Get(new Uri(_server.Root + "get")).Header("X-Test", "h").Execute())
			{
				Assert.Equal(HttpStatusCode.Created, response.StatusCode);
				Assert.Equal("yes", response.Headers["X-Reply"].Single());
				Assert.Equal("{\"Name\":\"GET\"}", new StreamReader(response.Stream).ReadToEnd());
			}

			var posted = await _factory.Post(new Uri(_server.Root + "post"), null, "application/x-www-form-urlencoded").PayloadParam("a", "1").Execute().ToEntity<Item>();
			Assert.Equal("POST", posted.Name);
			var put = await _factory.Put(new Uri(_server.Root + "put"), new MemoryStream(Encoding.UTF8.GetBytes("content")), "text/plain").Execute().Deserialize<Item>();
			Assert.Equal("PUT", put.Name);
			// The 204 reply has no body, so Deserialize falls back to the item made by the
			// factory.
			var deleted = await _factory.Delete(new Uri(_server.Root + "empty"), null, null).Execute().Deserialize(() => new Item { Name = "none" });
			Assert.Equal("none", deleted.Name);

			// Each record is (method, path, content type, body, X-Test header). The GET has no
			// content type, an empty body and the header value "h".
			Assert.Equal(("GET", "/get", null, "", "h"), _server.Requests[0]);
			Assert.Equal(("POST", "/post", "application/x-www-form-urlencoded", "a=1", null), _server.Requests[1]);
			Assert.Equal(("PUT", "/put", "text/plain", "content", null), _server.Requests[2]);
			Assert.Equal("DELETE", _server.Requests[3].Method);
		}
	}
}
