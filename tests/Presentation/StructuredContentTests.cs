/*
 * Tests structured content forms. Person attaches Name, Confirm and Age and builds a Form whose
 * content the given callback describes. Each helper waits up to five seconds for the first
 * matching value: Root for the content root, Children for a group with a given child count, and
 * Result for a field whose highest rule level is the expected one, optionally with a given
 * message. The tests cover field metadata and write-back, automatic and manual rules, many forms
 * built at once, visibility and enability, and nesting of groups, sub-forms and lists.
 */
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
		/// A view model with a form over its Name, Confirm and Age properties, set up by the given builder.
		/// </summary>
		private class Person : ViewModelBase
		{
			/// <summary>
			/// name feeds both Name and Confirm, so they start equal, while Age starts at 12.
			/// </summary>
			public Person(string name, Action<Person, IStructuredContentBuilder> form)
			{
				Build(vmb => vmb
					.Properties(pb => pb.Attach("Name", () => name).Attach("Confirm", () => name).Attach("Age", () => 12))
					.StructuredContent(Form, sc => form(this, sc)));
			}

			public IDynamicProperty<IStructuredContentSource> Form => this.GetProperty<IStructuredContentSource>();

			public IDynamicProperty<string> Name => this.GetProperty<string>();

			public IDynamicProperty<string> Confirm => this.GetProperty<string>();

			public IDynamicProperty<int> Age => this.GetProperty<int>();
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

		/// <summary>
		/// The level compared is the maximum over all rule results, so a single Error among
		/// Successes counts as Error; an empty result array never matches.
		/// </summary>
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
			// Values starts with the property's current value.
			Assert.Equal("Al", await First(field.Values, x => true));

			field.SetNewValue("Bob");
			// SetNewValue writes back to the view model's Name property.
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
				// Confirm's rule also takes Name, so changing Name alone re-evaluates Confirm: ""
				// against "" passes, while "" against "Bob" fails with Mismatch.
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

			// Leaves time for automatic evaluation; the manual rule must still be NotEvaluated
			// after it.
			await Task.Delay(200);
			await Result(manualName, RuleResultLevel.NotEvaluated);
			// A forced validation runs the manual rule as well and stays pending until adult
			// resolves; the empty Name gives Error and the false rule gives Warning, so the root
			// reports the higher level, Error.
			var validation = root.ValidateRules(CancellationToken.None, forced: true);
			adult.SetResult(false);
			Assert.Equal(RuleResultLevel.Error, await validation);
			manualName.SetNewValue("Bob");
			// An edit resets a manual rule to NotEvaluated instead of evaluating it again.
			await Result(manualName, RuleResultLevel.NotEvaluated);
			// Name now passes, so only Confirm's Warning is left.
			Assert.Equal(RuleResultLevel.Warning, await root.ValidateRules(CancellationToken.None, forced: true));
			manualName.SetNewValue("");
			await Result(manualName, RuleResultLevel.NotEvaluated);
			// Called without forced, the emptied Name still yields Error.
			Assert.Equal(RuleResultLevel.Error, await root.ValidateRules(CancellationToken.None));
		}

		[Fact]
		public async Task Thirty_forms_built_at_once_each_evaluate_every_rule()
		{
			TestApp.Setup();
			var people = Enumerable.Range(0, 30).Select(_ => new Person("", (p, sc) =>
			{
				sc.Field(p.Name).Required("Required");
				// Age starts at 12, below 18, so the rule fails with Too young until the value is
				// set to 18.
				sc.Field(p.Age).CustomRule(async (int age, CancellationToken ct) => { await Task.Yield(); return age >= 18; }, () => "Too young");
				sc.Field(p.Confirm).CustomRule(p.Name, async (string confirm, string name, CancellationToken ct) => { await Task.Yield(); return confirm == name; }, () => "Mismatch");
			}) { ServiceLocator = TestApp.Context }).ToArray();

			await Task.WhenAll(people.Select(async person =>
			{
				var children = await Children(await Root(person), 3);
				await Result(children[0], RuleResultLevel.Error, "Required");
				await Result(children[1], RuleResultLevel.Error, "Too young");
				((IContentWritableField)children[1]).SetNewValue(18);
				await Result(children[1], RuleResultLevel.Success);
				((IContentWritableField)children[0]).SetNewValue("Bob");
				// Setting Name to "Bob" while Confirm is still "" makes Confirm's rule fail with
				// Mismatch.
				await Result(children[2], RuleResultLevel.Error, "Mismatch");
				((IContentWritableField)children[2]).SetNewValue("Bob");
				await Result(children[2], RuleResultLevel.Success);
			}));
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

			// A hidden field is removed from the children, so the root drops to Confirm only.
			visible.OnNext(false);
			Assert.Equal("Confirm", (await Children(root, 1)).Single().Name);
			visible.OnNext(true);
			await Children(root, 2);

			// A field is enabled only while both the source's SetEnability and its own Enability
			// stream are true; either one turning false disables it.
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
		public async Task A_form_holds_fields_groups_sub_forms_and_lists_in_order()
		{
			TestApp.Setup();
			// Three separate people whose forms each hold only their Name field.
			var people = new[] { "Al", "Bob", "Cy" }.Select(n => new Person(n, (p, sc) => sc.Field(p.Name)) { ServiceLocator = TestApp.Context }).ToArray();
			var items = new BehaviorSubject<object[]>(new object[] { people[0], people[1] });
			var person = new Person("Di", (p, sc) =>
			{
				sc.Field(p.Name);
				sc.Group("Extra", g => g.Field(p.Confirm));
				sc.SubForm("Self", people[2].Form.Value.Where(x => x != null));
				sc.List("People", items, item => ((Person)item).Form);
				// Name is added a second time, yet the root still lists four children, so the
				// repeated property does not add a child.
				sc.Field(p.Name);
			}) { ServiceLocator = TestApp.Context };
			var children = await Children(await Root(person), 4);
			Assert.Equal(new[] { "Name", "Extra", "Self", "People" }, children.Select(x => x.Name));
			Assert.Equal("Confirm", (await Children((IContentGroup)children[1], 1)).Single().Name);
			// A sub-form is a group holding the other form's content root itself.
			Assert.Same(await Root(people[2]), (await Children((IContentGroup)children[2], 1)).Single());

			var list = (IContentGroup)children[3];
			// A list holds each item's form root in the items' order and reorders when a new item
			// array arrives.
			Assert.Equal(new[] { await Root(people[0]), await Root(people[1]) }, await Children(list, 2));
			items.OnNext(new object[] { people[2], people[0], people[1] });
			var groups = await Children(list, 3);
			Assert.Equal(new[] { await Root(people[2]), await Root(people[0]), await Root(people[1]) }, groups);
			((IContentWritableField)(await Children((IContentGroup)groups[2], 1)).Single()).SetNewValue("Ben");
			// After the reorder, the third group is the form of people[1], so editing its field
			// sets the Name of people[1].
			await ViewModelBuildingTests.Until(() => "Ben".Equals(people[1]["Name"]));
		}
	}
}
