/*
 * Lazily builds one logger repository, taken from the service locator or a default, and hands out
 * one Log per name, cached in a dictionary.
 */
extern alias CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging.Default;

namespace velneNex.Umbrella.Logging
{
	public static class LogManager
	{
		public static ILoggerRepository Repository
		{
			get { return Lazy.Get(ref _repository, () => BuildRepository()); }
		}

		private static ILoggerRepository BuildRepository()
		{
			try
			{
				// With no locator provider set, ServiceLocator.Current throws
				// NullReferenceException. A null result from the locator also falls back to the
				// default.
				return ServiceLocator.Current.GetInstance<ILoggerRepository>() ?? new DefaultLoggerRepository();
			}
			catch (NullReferenceException)
			{
				return new DefaultLoggerRepository();
			}
			catch (CommonServiceLocator::Microsoft.Practices.ServiceLocation.ActivationException)
			{
				return new DefaultLoggerRepository();
			}
		}

		private static ILoggerRepository _repository;


		private static Dictionary<string, ILog> _logs = new Dictionary<string, ILog>();



		public static void RefreshLogLevel()
		{
			// The cast to Log holds because GetLogger stores only Log instances. Call this after
			// registering loggers so the enabled flags update.
			_logs.ToArray().ForEach(l => (l.Value as Log).RefreshLevel());
		}

		public static ILog GetLogger(string name)
		{
			return _logs.FindOrCreate(name, () => new Log(name, Repository));
		}

		public static ILog GetLogger(Type type)
		{
			return GetLogger(type.FullName);
		}
	}
}
