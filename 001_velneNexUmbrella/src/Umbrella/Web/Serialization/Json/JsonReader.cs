/*
 * Subclasses supply character reading, and disposal follows the standard pattern, in which
 * Dispose() suppresses the finalizer that would otherwise call Dispose(false).
 */
using System;

namespace Umbrella.Web.Serialization.Json
{
	public abstract class JsonReader : IDisposable
	{
		public abstract char ReadChar();
		public abstract bool TryReadChar( out char? c );

		public void Dispose()
		{
			Dispose( true );

			GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( bool isDisposing )
		{
		}

		~JsonReader()
		{
			Dispose( false );
		}
	}
}
