/*
 * Reads navigation parameters attached to view models. A static store, keyed by view-model
 * instance and then by name, holds an activity-parameter dictionary under a reserved key alongside
 * per-name string entries. Lookups try the activity dictionary first and convert what they find.
 * Otherwise they fall back to a per-name entry in the store. AttachParameters sets the activity
 * dictionary, and AttachNavigationParametersFrom copies a parent's entries to a child.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Light
{
	public static class ViewModelNavigationParametersExtensions
	{
	    /// <summary>
	    /// Shared by every view model. Entries are separated by instance and then by parameter
	    /// name.
	    /// </summary>
	    private static readonly WeakAttachedDictionary<ViewModelBase, string> __viewModelParameters = new WeakAttachedDictionary<ViewModelBase, string>();


	    public static string GetParameter(this ViewModelBase viewModel, string parameterName)
		{
			object value;

			// When the name is not in the activity dictionary, the lookup falls back to the
			// per-name entry. The fallback factory logs a warning and yields null.
			return GetActivityParameters(viewModel).TryGetValue(parameterName, out value)
				? ConvertTo<string>(value)
				: __viewModelParameters.GetValue<string>(
					viewModel,
					parameterName,
					() =>
					{
						viewModel
							.Log()
							.Warn("Parameter {0} was not provided to view-model {1}".InvariantCultureFormat(parameterName, viewModel.ToString()));

						return null;
					});
		}

		public static string GetRequiredParameter(this ViewModelBase viewModel, string parameterName)
		{
			object value;

			// A missing entry and a stored null both end in ArgumentNullException carrying the
			// parameter name.
			return GetActivityParameters(viewModel).TryGetValue(parameterName, out value)
				? ConvertTo<string>(value)
				: __viewModelParameters.GetValue<string>(
					viewModel,
					parameterName,
					() => { throw new ArgumentNullException(parameterName); }) ?? throw new ArgumentNullException(parameterName);
		}

		public static TOutput GetParameter<TOutput>(this ViewModelBase viewModel, string parameterName)
		{
			object value;

			// The fallback goes through the string overload, so a missing parameter still logs its
			// warning. The string is then converted to TOutput.
			return GetActivityParameters(viewModel).TryGetValue(parameterName, out value)
				? ConvertTo<TOutput>(value)
				: viewModel
					.GetParameter(parameterName)
					.SelectOrDefault(v => v.Conversion().To<TOutput>());
		}

		public static TOutput GetRequiredParameter<TOutput>(this ViewModelBase viewModel, string parameterName)
		{
			object value;

			return GetActivityParameters(viewModel).TryGetValue(parameterName, out value)
				? ConvertTo<TOutput>(value)
				: viewModel
					.GetRequiredParameter(parameterName)
					.SelectOrDefault(v => v.Conversion().To<TOutput>());
		}

		internal static void AttachParameters(this ViewModelBase viewModel,
			IDictionary<string, object> parameters)
		{
			// Null is replaced with an empty dictionary, so later lookups never get a null
			// dictionary. This call replaces any earlier activity dictionary.
			__viewModelParameters.SetValue<IDictionary<string, object>>(viewModel,
				"__Activity__Parameters__",
				parameters
				 ?? new Dictionary<string, object>());
		}

		private static IDictionary<string, object> GetActivityParameters(this ViewModelBase vm)
		{
			// A view model with no attached parameters gets an empty dictionary, so TryGetValue
			// simply misses.
			return __viewModelParameters.GetValue<IDictionary<string, object>>(
				vm,
				"__Activity__Parameters__",
				() => new Dictionary<string, object>());
		}

		private static TValue ConvertTo<TValue>(object value)
		{
			// Null converts to default(TValue), for example 0 for int.
			if (value == null)
			{
				return default(TValue);
			}
			
			// A value already of the target type is returned as it is, skipping conversion.
			if (value is TValue)
			{
				return (TValue)value;
			}

			return value.Conversion().To<TValue>();
		}

		internal static void AttachNavigationParametersFrom(this ViewModelBase childViewModel,
			ViewModelBase parentViewModel)
		{
			// Copies all of the parent's stored entries to the child, including the activity
			// dictionary under its reserved key.
			__viewModelParameters.CopyValues(parentViewModel, childViewModel);
		}
	}

}
