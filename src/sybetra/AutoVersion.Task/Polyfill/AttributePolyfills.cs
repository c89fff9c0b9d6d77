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

    /// <summary>Specifies that when a method returns <see cref="ReturnValue"/>, the parameter will not be <see langword="null"/> even if the corresponding type allows it.</summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    sealed class NotNullWhenAttribute : Attribute
    {
        /// <summary>Initializes the attribute with the specified return value condition.</summary>
        /// <param name="returnValue">The return value condition. If the method returns this value, the associated parameter will not be <see langword="null"/>.</param>
        public NotNullWhenAttribute(bool returnValue) => ReturnValue = returnValue;

        /// <summary>Gets the return value condition.</summary>
        public bool ReturnValue { get; }
    }
}
