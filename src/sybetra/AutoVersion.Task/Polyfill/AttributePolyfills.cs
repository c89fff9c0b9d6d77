namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>Specifies that null is accepted as an input even if the corresponding type disallows it.</summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property, Inherited = false)]
    sealed class AllowNullAttribute : Attribute
    {
        /// <summary>Initializes the attribute.</summary>
        public AllowNullAttribute() { }
    }

    /// <summary>Specifies that null is rejected as an input even if the corresponding type allows it.</summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property, Inherited = false)]
    sealed class DisallowNullAttribute : Attribute
    {
        /// <summary>Initializes the attribute.</summary>
        public DisallowNullAttribute() { }
    }

    /// <summary>Specifies that the method doesn't return.</summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    sealed class DoesNotReturnAttribute : Attribute
    {
        /// <summary>Initializes the attribute.</summary>
        public DoesNotReturnAttribute() { }
    }

    /// <summary>Specifies that an output may be <see langword="null"/> even if the corresponding type disallows it.</summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, Inherited = false)]
    sealed class MaybeNullAttribute : Attribute
    {
        /// <summary>Initializes the attribute.</summary>
        public MaybeNullAttribute() { }
    }

    /// <summary>Specifies that an output will not be <see langword="null"/> even if the corresponding type allows it.</summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, Inherited = false)]
    sealed class NotNullAttribute : Attribute
    {
        /// <summary>Initializes the attribute.</summary>
        public NotNullAttribute() { }
    }
}
