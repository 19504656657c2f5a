/*
 * Declares marker attributes in the DNGuard namespace that hold no data and run no logic; they
 * only tag code elements for whatever reads them through reflection. With no AttributeUsage
 * declared, each can be put on any kind of target, once per element, and is inherited. One
 * attribute stores four settable options, each backed by a private field with a default. Applying
 * it with no named arguments therefore gives ApplyToMembers true, Exclude true, Feature "all" and
 * the strip flag true.
 */
using System;
using System.Security.Permissions;

namespace DNGuard
{
    /// <summary>
    /// Carries no state, so being present on an element is the only thing it conveys.
    /// </summary>
    public sealed class SecureMethodAttribute : Attribute
    {
        public SecureMethodAttribute()
        {
        }
    }
    public sealed class SecureCallbackMethodAttribute : Attribute
    {
        public SecureCallbackMethodAttribute()
        {
        }
    }
    public sealed class NonSecureAttribute : Attribute
    {
        public NonSecureAttribute()
        {
        }
    }
    public sealed class NonHVMProxyAttribute : Attribute
    {
        public NonHVMProxyAttribute()
        {
        }
    }
    public sealed class NonDVMAttribute : Attribute
    {
        public NonDVMAttribute()
        {
        }
    }
    public sealed class ObfuscationAttribute : Attribute
    {
        /// <summary>
        /// Each property below only reads or writes its backing field, so a named argument replaces
        /// the default and no value is checked.
        /// </summary>
        private bool m_applyToMembers = true;

        private bool m_exclude = true;

        /// <summary>
        /// Any string is accepted here, null included.
        /// </summary>
        private string m_feature = "all";

        private bool m_strip = true;

        public bool ApplyToMembers
        {
            get
            {
                return this.m_applyToMembers;
            }
            set
            {
                this.m_applyToMembers = value;
            }
        }

        public bool Exclude
        {
            get
            {
                return this.m_exclude;
            }
            set
            {
                this.m_exclude = value;
            }
        }

        public string Feature
        {
            get
            {
                return this.m_feature;
            }
            set
            {
                this.m_feature = value;
            }
        }

        public bool StripAfterObfuscation
        {
            get
            {
                return this.m_strip;
            }
            set
            {
                this.m_strip = value;
            }
        }

        public ObfuscationAttribute()
        {
        }
    }
}
