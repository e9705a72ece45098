/*
 * Declares an attribute with four settings: apply to members, exclude, a feature name and a strip
 * flag. It may be applied several times to one target and is not inherited by derived types.
 */
using System;

namespace Umbrella
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor |
        AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Method |
        AttributeTargets.Module | AttributeTargets.Property | AttributeTargets.Struct,
        AllowMultiple = true, Inherited = false)]
    public sealed class ObfuscationAttribute : Attribute
    {
        private bool m_applyToMembers;
        /// <summary>
        /// Defaults: exclude on, feature "all", strip on, apply to members off.
        /// </summary>
        private bool m_exclude = true;
        private string m_feature = "all";
        private bool m_strip = true;

        public ObfuscationAttribute()
        {
        }

        public bool ApplyToMembers
        {
            get { return m_applyToMembers; }
            set { m_applyToMembers = value; }
        }

        public bool Exclude
        {
            get { return m_exclude; }
            set { m_exclude = value; }
        }

        public string Feature
        {
            get { return m_feature; }
            set { m_feature = value; }
        }

        public bool StripAfterObfuscation
        {
            get { return m_strip; }
            set { m_strip = value; }
        }
    }
}
