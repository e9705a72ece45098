/*
 * Reads the members of an instance's type and the attributes set on them.
 */
using System;
using System.Linq;
using System.Reflection;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Reflection
{
	public static class ReflectionExtensions
	{
		public static ReflectionExtensionPoint Reflection(this object instance)
		{
			return new ReflectionExtensionPoint(instance);
		}

		public static MemberDescriptor GetDescriptor(this MemberInfo member)
		{
			return new MemberDescriptor(member);
		}
	}

	public class ReflectionExtensionPoint : ExtensionPoint<object>
	{
		public ReflectionExtensionPoint(object instance)
			: base(instance)
		{
		}

		/// <summary>
		/// The member of that name of the instance's type; its descriptor finds nothing when there is none.
		/// </summary>
		public MemberDescriptor GetDescriptor(string name)
		{
			return new MemberDescriptor(ExtendedType.GetMember(name).FirstOrDefault());
		}
	}

	public class MemberDescriptor
	{
		public MemberDescriptor(MemberInfo member)
		{
			Member = member;
		}

		public MemberInfo Member { get; private set; }

		public T FindAttribute<T>()
			where T : Attribute
		{
			return Member == null ? null : Member.GetCustomAttribute<T>();
		}
	}
}
