/*
 * The list group constructor feeds the group's children from the list builder's source of view
 * model collections, passing each collection through AddItemFromList.
 */
namespace velneNex.Umbrella.Presentation.StructuredContent.Builders
{
	using Fields;
	using Extensions;
	using Logging;
	using System;
	using System.Collections.Generic;

	internal partial class StructuredContentBuilder
	{
		private partial class ListGroup
		{
			private readonly StructuredContentListBuilder builder;
			private readonly List<object> sourceList = new List<object>();
			private readonly List<IContentFieldBase> subFormsContentList = new List<IContentFieldBase>();
			private readonly Dictionary<IContentFieldBase, IDisposable> _enabilitySubscriptions = new Dictionary<IContentFieldBase, IDisposable>();
			/// <summary>
			/// Holds the subscription opened in the constructor.
			/// </summary>
			private readonly IDisposable _subscription;
			private int locked;

			public ListGroup(StructuredContentListBuilder builder, IEnumerable<StructuredContentContainerDefinition> containers)
				: base(builder, containers)
			{
				this.builder = builder;

				// Each result goes into _childrenSource; an error is only logged, and by the Rx
				// contract the subscription then receives nothing more.
				_subscription = builder.ViewModelsCollectionSource
					.SelectManyDisposePrevious(AddItemFromList)
					.Subscribe(
						x => _childrenSource.OnNext(x),
						ex => this.Log().Error(ex)
					);
			}
		}
	}
}
