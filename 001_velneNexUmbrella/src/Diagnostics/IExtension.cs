/*
 * Declares the apply-to-target contract, with a typed form layered over an object-based one.
 */
using velneNex.Umbrella.Diagnostics;

namespace velneNex.Umbrella.Diagnostics
{
    public interface IExtension<TTarget>:IExtension
    {
        void ApplyTo(TTarget target);
    }

    public interface IExtension
    {
        void ApplyTo(object target);
    }
}
