/*
 * Checks, as soon as the attribute is built, that the type named as a deserializer implements the
 * generic serializer interface, is concrete and has a parameterless constructor. Any failed check
 * throws InvalidOperationException, and only an accepted type is stored in the private field.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Umbrella.Web.Serialization.Json
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public class CustomDeserializerAttribute : Attribute
	{
		Type _type;

		public CustomDeserializerAttribute( Type type )
		{
			// Going through the setter means each instance is checked at construction, not later.
			Type = type;
		}

		public Type Type
		{
			set
			{
				ValidateType( value );
				_type = value;
			}
		}

		void ValidateType( Type value )
		{
			if( !value.GetTypeInfo().ImplementedInterfaces.Any( i => i.IsConstructedGenericType && i.GetGenericTypeDefinition() == typeof( ICustomTypeSerializer<> ) ) )
			{
				throw new InvalidOperationException( "The type specified as Custom Deserializer does not implement ICustomTypeDeserializer<>." );
			}

			if( value.GetTypeInfo().IsAbstract )
			{
				throw new InvalidOperationException( "Cannot use an abstract class as a Custom Deserializer" );
			}

			if( value.GetTypeInfo().IsInterface )
			{
				throw new InvalidOperationException( "Cannot use an interface class as a Custom Deserializer" );
			}

			// The check passes when at least one declared instance constructor takes no parameters, so a
			// class whose only constructor takes a string throws.
			if( value.GetTypeInfo().DeclaredConstructors.Where( c => !c.IsStatic ).All( c => c.GetParameters().Any() ) )
			{
				throw new InvalidOperationException( "The class specified does not have a default parameterless constructor." );
			}
		}
	}
}
