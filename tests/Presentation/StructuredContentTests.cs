using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.StructuredContent;
using velneNex.Umbrella.Presentation.StructuredContent.Builders;
using velneNex.Umbrella.Presentation.StructuredContent.Fields;
using Xunit;

namespace velneNex.Umbrella.Tests.Presentation
{
	public class StructuredContentTests
	{
		/// <summary>
		/// A view model with a form over its Name and Confirm properties, set up by the given builder.
		/// </summary>
		private class Person : ViewModelBase
		{
			public Person(string name, Action<Person, IStructuredContentBuilder> form)
			{
				Build(vmb => vmb
					.Properties(pb => pb.Attach("Name", () => name).Attach("Confirm", () => name))
					.StructuredContent(Form, sc => form(this, sc)));
			}

			public IDynamicProperty<IStructuredContentSource> Form => this.GetProperty<IStructuredContentSource>();

			public IDynamicProperty<string> Name => this.GetProperty<string>();

			public IDynamicProperty<string> Confirm => this.GetProperty<string>();
		}

		private static Task<T> First<T>(IObservable<T> source, Func<T, bool> predicate)
		{
			return source.Where(predicate).FirstAsync().Timeout(TimeSpan.FromSeconds(5)).ToTask();
		}

		private static async Task<IContentGroup> Root(Person person)
		{
			return (await First(person.Form.Value, x => x != null)).ContentRoot;
		}

		private static async Task<IContentFieldBase[]> Children(IContentGroup group, int count)
		{
			return await First(group.ChildrenSource, x => x.Length == count);
		}

		private static Task Result(IContentFieldBase field, RuleResultLevel level, string message = null)
		{
			return First(field.ValidationResult, r => r.Length > 0 && r.Max(x => x.Level) == level && (message == null || r.Any(x => x.Message == message)));
		}

		[Fact]
		public async Task A_form_lists_its_field_and_writes_to_the_property()
		{
			TestApp.Setup();
			var person = new Person("Al", (p, sc) => sc.Field(p.Name).Label("Name").Template("Text").Required("Required", 2)) { ServiceLocator = TestApp.Context };

			var field = (IContentWritableField)(await Children(await Root(person), 1)).Single();
			Assert.Equal("Name", field.Name);
			Assert.Equal("Name", field.Label);
			Assert.Equal("Text", field.Definition.TemplateName);
			Assert.Equal(typeof(string), field.Type);
			Assert.Equal("Al", await First(field.Values, x => true));

			field.SetNewValue("Bob");
			await ViewModelBuildingTests.Until(() => "Bob".Equals(person["Name"]));
		}

		[Fact]
		public async Task Rules_validate_automatically_or_when_asked()
		{
			TestApp.Setup();
			var adult = new TaskCompletionSource<bool>();
			var person = new Person("", (p, sc) =>
			{
				sc.Field(p.Name).Required("Required", 2);
				sc.Field(p.Confirm).CustomRule(p.Name, async (string confirm, string name, CancellationToken ct) => { await Task.Yield(); return confirm == name; }, () => "Mismatch");
			}) { ServiceLocator = TestApp.Context };
			var children = await Children(await Root(person), 2);
			var name = (IContentWritableField)children[0];
			var confirm = (IContentWritableField)children[1];

			await Result(name, RuleResultLevel.Error, "Required");
			await Result(confirm, RuleResultLevel.Success);
			name.SetNewValue("Bob");
			await Result(name, RuleResultLevel.Success);
			await Result(confirm, RuleResultLevel.Error, "Mismatch");
			confirm.SetNewValue("Bob");
			await Result(confirm, RuleResultLevel.Success);

			var manual = new Person("", (p, sc) =>
			{
				sc.Field(p.Name).Required("Required", mode: RuleOperationMode.Manual);
				sc.Field(p.Confirm).CustomRule(async (string value, CancellationToken ct) => await adult.Task, () => "Short", invalidLevel: RuleResultLevel.Warning);
			}) { ServiceLocator = TestApp.Context };
			var root = await Root(manual);
			var manualName = (IContentWritableField)(await Children(root, 2))[0];

			await Task.Delay(200);
			await Result(manualName, RuleResultLevel.NotEvaluated);
			var validation = root.ValidateRules(CancellationToken.None, forced: true);
			adult.SetResult(false);
			Assert.Equal(RuleResultLevel.Error, await validation);
			manualName.SetNewValue("Bob");
			await Result(manualName, RuleResultLevel.NotEvaluated);
			Assert.Equal(RuleResultLevel.Warning, await root.ValidateRules(CancellationToken.None, forced: true));
			manualName.SetNewValue("");
			await Result(manualName, RuleResultLevel.NotEvaluated);
			Assert.Equal(RuleResultLevel.Error, await root.ValidateRules(CancellationToken.None));
		}

		[Fact]
		public async Task Visibility_removes_the_field_and_enability_combines_with_the_group()
		{
			TestApp.Setup();
			var visible = new BehaviorSubject<bool>(true);
			var enabled = new BehaviorSubject<bool>(true);
			var person = new Person("Al", (p, sc) =>
			{
				sc.Field(p.Name).Visibility(visible);
				sc.Field(p.Confirm).Enability(enabled);
			}) { ServiceLocator = TestApp.Context };
			var source = await First(person.Form.Value, x => x != null);
			var root = source.ContentRoot;
			var confirm = (await Children(root, 2))[1];

			visible.OnNext(false);
			Assert.Equal("Confirm", (await Children(root, 1)).Single().Name);
			visible.OnNext(true);
			await Children(root, 2);

			Assert.True(await First(confirm.Enability, x => true));
			source.SetEnability(false);
			await First(confirm.Enability, x => !x);
			source.SetEnability(true);
			enabled.OnNext(false);
			await First(confirm.Enability, x => !x);
			enabled.OnNext(true);
			await First(confirm.Enability, x => x);
		}

		[Fact]
		public async Task A_list_gives_one_sub_form_per_item()
		{
			TestApp.Setup();
			var first = new Person("Al", (p, sc) => sc.Field(p.Name)) { ServiceLocator = TestApp.Context };
			var second = new Person("Bob", (p, sc) => sc.Field(p.Name)) { ServiceLocator = TestApp.Context };
			var items = new BehaviorSubject<object[]>(new object[] { first });
			var person = new Person("Cy", (p, sc) =>
			{
				sc.Children.Add(new StructuredContentListBuilder(sc, "People", items, item => ((Person)item).Form));
				sc.Children.Add(new StructuredContentSubFormBuilder(sc, "Self", first.Form.Value.Where(x => x != null)));
			}) { ServiceLocator = TestApp.Context };
			var children = await Children(await Root(person), 2);
			var list = (IContentGroup)children[0];
			var subForm = (IContentGroup)children[1];

			Assert.Same(await Root(first), (await Children(subForm, 1)).Single());
			Assert.Same(await Root(first), (await Children(list, 1)).Single());
			items.OnNext(new object[] { second, first });
			var groups = await Children(list, 2);
			Assert.Equal(new[] { await Root(second), await Root(first) }, groups);
			Assert.Equal("Bob", await First(((IContentReadableField)(await Children((IContentGroup)groups[0], 1)).Single()).Values, x => true));
			items.OnNext(new object[] { second });
			Assert.Same(await Root(second), (await Children(list, 1)).Single());
		}
	}
}
