/*
 * Covers pooling, settings persistence and the custom deserializer attribute. Pool keeps released
 * instances for reuse and tracks Total, Available and MaxInUse, unless InstancePooling marks the
 * type as not recyclable. SettingsDataPersister keeps one value under a key in a settings service
 * with in-memory storage, and Update saves its result only when the updater calls Commit.
 * CustomDeserializerAttribute rejects serializer types that are abstract, lack a parameterless
 * constructor or do not implement the serializer interface.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Web.Serialization.Json;
using velneNex.Umbrella.Patterns.Persistence;
using velneNex.Umbrella.Patterns.Pooling;
using velneNex.Umbrella.Services.Settings;
using Xunit;

namespace velneNex.Umbrella.Tests.Infrastructure
{
	public class PatternsTests
	{
		private class Pooled
		{
		}

		private class NotRecycled
		{
		}

		[Fact]
		public void Pool_reuses_released_instances_and_counts_them()
		{
			var pool = new Pool<Pooled>(type => (Pooled)Activator.CreateInstance(type));
			// Two preloads still leave a Total of one.
			pool.PreloadInstance();
			pool.PreloadInstance();
			Assert.Equal(1, pool.Total);

			var first = pool.GetOrCreateInstance();
			// The first call takes the preloaded instance and the second creates one, which brings
			// Total to 2.
			var second = pool.GetOrCreateInstance();
			Assert.Equal(2, pool.Total);
			pool.ReleaseInstance(first);
			// The released instance is handed out again instead of a new one.
			Assert.Same(first, pool.GetOrCreateInstance());
			// Two instances were out at the same time, so MaxInUse is 2.
			Assert.Equal(2, pool.MaxInUse);

			// With the type marked not recyclable, ReleaseInstance keeps nothing: Total and
			// Available both stay at 0.
			InstancePooling.SetIsRecyclable(typeof(NotRecycled), false);
			var unrecycled = new Pool<NotRecycled>(type => new NotRecycled());
			unrecycled.ReleaseInstance(unrecycled.GetOrCreateInstance());
			Assert.Equal(0, unrecycled.Total);
			Assert.Equal(0, unrecycled.Available);
			// Keeps second referenced up to this point.
			GC.KeepAlive(second);
		}

		public class Data
		{
			public int Count;
		}

		[Fact]
		public async Task SettingsDataPersister_saves_loads_and_updates_only_on_commit()
		{
			var settings = new SettingsService<string>(new InMemoryStorageSettingProvider(Scheduler.Default), Scheduler.Default);
			var persister = new SettingsDataPersister<string, Data>(settings, "data");

			// Before any Save, Load returns null.
			Assert.Null(await persister.Load(CancellationToken.None));
			await persister.Save(CancellationToken.None, new Data { Count = 1 });
			Assert.Equal(1, (await persister.Load(CancellationToken.None)).Count);

			// The updater returns Count 11 but never commits, so Update gives back the stored
			// value with Count 1 and nothing is saved.
			var notCommitted = await persister.Update(CancellationToken.None, (data, context) => new Data { Count = data.Count + 10 });
			Assert.Equal(1, notCommitted.Count);
			Assert.Equal(1, (await persister.Load(CancellationToken.None)).Count);

			// Calling Commit inside the updater keeps its result: the stored Count 1 becomes 2,
			// which both Update and a later Load return.
			var committed = await persister.Update(CancellationToken.None, (data, context) => { context.Commit(); return new Data { Count = data.Count + 1 }; });
			Assert.Equal(2, committed.Count);
			Assert.Equal(2, (await persister.Load(CancellationToken.None)).Count);
		}

		private class Deserializer : ICustomTypeSerializer<int>
		{
			public int Read(JsonReader reader, char firstChar, out char? overChar, IStaticSerializerProvider staticSerializerProvider) { overChar = null; return 0; }
			public void Write(JsonWriter writer, int value, IStaticSerializerProvider staticSerializerProvider) { }
		}

		private abstract class AbstractDeserializer : ICustomTypeSerializer<int>
		{
			public int Read(JsonReader reader, char firstChar, out char? overChar, IStaticSerializerProvider staticSerializerProvider) { overChar = null; return 0; }
			public void Write(JsonWriter writer, int value, IStaticSerializerProvider staticSerializerProvider) { }
		}

		private class DeserializerWithArgument : Deserializer
		{
			/// <summary>
			/// Its only constructor takes an argument, which the attribute refuses.
			/// </summary>
			public DeserializerWithArgument(string argument) { }
		}

		[Fact]
		public void CustomDeserializerAttribute_accepts_only_concrete_serializers_with_a_parameterless_constructor()
		{
			new CustomDeserializerAttribute(typeof(Deserializer));
			Assert.Throws<InvalidOperationException>(() => new CustomDeserializerAttribute(typeof(AbstractDeserializer)));
			Assert.Throws<InvalidOperationException>(() => new CustomDeserializerAttribute(typeof(DeserializerWithArgument)));
			// String does not implement ICustomTypeSerializer, so it is refused as well.
			Assert.Throws<InvalidOperationException>(() => new CustomDeserializerAttribute(typeof(string)));
		}
	}
}
