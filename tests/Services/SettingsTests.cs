/*
 * Checks SettingsService over two providers. With the in-memory provider, the default is stored on
 * first read, later writes are published, and a second service on the same provider sees them.
 * With the ApplicationDataContainer provider, values are stored as the serializer's bytes.
 */
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using velneNex.Umbrella.Patterns.Serialization;
using velneNex.Umbrella.Services.Settings;
using Windows.Storage;
using Xunit;

namespace velneNex.Umbrella.Tests.Services
{
	public class SettingsTests
	{
		[Fact]
		public async Task SettingsService_stores_the_default_and_publishes_later_values()
		{
			var provider = new InMemoryStorageSettingProvider(Scheduler.Default);
			var settings = new SettingsService<string>(provider, Scheduler.Default);

			// Replay with Connect keeps every published value, so the later FirstAsync and Take(2)
			// both see the sequence from its start, 5 then 6.
			var values = settings.GetValue("k", () => 5).Replay();
			values.Connect();
			Assert.Equal(5, await values.FirstAsync());
			await settings.SetValue("k", 6);
			Assert.Equal(6, await values.FirstAsync(v => v != 5).Timeout(System.TimeSpan.FromSeconds(5)));
			Assert.Equal(new[] { 5, 6 }, await values.Take(2).ToArray());

			var other = new SettingsService<string>(provider, Scheduler.Default);
			Assert.Equal(6, await other.GetValue("k", () => 0).FirstAsync());
		}

		[Fact]
		public async Task ApplicationDataContainer_settings_go_through_the_serializer()
		{
			var container = new ApplicationDataContainer();
			var settings = new SettingsService<string>(new ApplicationDataContainerSettingProvider(Scheduler.Default, new JsonSerializer(), container), Scheduler.Default);

			await settings.SetValue("name", "value");
			// The JSON serializer from TestApp stores the UTF-8 bytes of the JSON string, quotes
			// included.
			Assert.Equal("\"value\"", System.Text.Encoding.UTF8.GetString((byte[])container.Values["name"]));
			Assert.Equal("value", await settings.GetValue<string>("name", (System.Func<string>)null).FirstAsync());
		}
	}
}
