/*
 * Switches the current thread's UI and formatting cultures, and restores the ones captured at
 * construction when disposed; it is meant for a using block.
 */
using System;
using System.Globalization;
using System.Threading;

namespace velneNex.Umbrella.Localisation
{
	public class CultureContext : IDisposable
	{
		private readonly CultureInfo _previousUICulture;
		private readonly CultureInfo _previousCulture;

		public CultureContext(CultureInfo uiCulture, CultureInfo culture = null)
		{
			_previousUICulture = CultureInfo.CurrentUICulture;
			_previousCulture = CultureInfo.CurrentCulture;

			SetCurrentCulture(uiCulture, culture);
		}

		public void Dispose()
		{
			// This writes to the calling thread, so dispose on the thread that created the
			// context.
			SetCurrentCulture(_previousUICulture, _previousCulture);
		}

		public static void SetCurrentCulture(CultureInfo uiCulture, CultureInfo culture = null)
		{
			if (uiCulture == null)
				throw new ArgumentNullException("uiCulture");

			Thread.CurrentThread.CurrentUICulture = uiCulture;
			// A null culture falls back to uiCulture, so Create("fr-FR") sets both cultures to
			// fr-FR.
			Thread.CurrentThread.CurrentCulture = culture ?? uiCulture;
		}

		public static CultureContext Create(string cultureIdentifier)
		{
			return new CultureContext(new CultureInfo(cultureIdentifier));
		}
	}
}
