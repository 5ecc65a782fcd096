using System;

namespace Ride.Annotations
{
    /// <summary>
    /// Flags: UpdatedContent includes the ModifyExistingContent bit, so 2 | 4 = 6.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>Method does not use or modify content of the collection.</summary>
        None = 0,

        /// <summary>Method only reads content of the collection but does not modify it.</summary>
        Read = 1,

        /// <summary>Method can change content of the collection but does not add new elements.</summary>
        ModifyExistingContent = 2,

        /// <summary>Method can add new elements to the collection.</summary>
        UpdatedContent = ModifyExistingContent | 4
    }

    /// <summary>
    /// The condition an assertion method checks on its argument.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// The explicit values keep each name fixed to its number.
        /// </summary>
        IS_TRUE = 0,

        IS_FALSE = 1,

        IS_NULL = 2,

        IS_NOT_NULL = 3
    }

    /// <summary>
    /// Indicates that marked symbol is used implicitly
    /// (e.g. via reflection, in external library), so this symbol
    /// will not be marked as unused (as well as by other usage inspections)
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags : int
    {
        /// <summary> Default value, combines access, assignment and instantiation with fixed constructor signature </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary> Only entity marked with attribute considered used </summary>
        Access = 1,
        /// <summary> Indicates implicit assignment or initialization </summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters will not be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>
        /// Indicates implicit instantiation of a type without
        /// constructor signature.That means any unused constructor parameters
        /// will be reported as such.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }

    /// <summary>
    /// Can be applied to kinds of targets, though does not apply directly, it will be "passed" to all marked by source.
    /// So you can mark property than everything inside it will be considered as used.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary> Default, equal to <see cref="Itself"/> </summary>
        Default = Itself,
        /// <summary>
        /// Target itself is considered as used
        /// </summary>
        Itself = 1 << 0,
        /// <summary>
        /// Members of entity marked will be considered used
        ///  </summary>
        Members = 1 << 1,
        /// <summary>
        /// Inherited entities are used as well
        ///  </summary>
        WithInheritors = 1 << 2,
        /// <summary>
        /// Entity marked and its members are all considered used
        ///  </summary>
        WithMembers = Itself | Members
    }
}
