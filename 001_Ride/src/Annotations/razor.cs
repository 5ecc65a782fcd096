/*
 * Declares more metadata-only attributes in the same namespace. Some are method and parameter
 * markers with no data. The rest are assembly-level attributes that record strings, such as a
 * directive, a base type name, an injected type with its field name, or a namespace name. Every
 * assembly-level one sets AllowMultiple, so an assembly can declare any number of each.
 */
using System;
using System.Diagnostics.CodeAnalysis;

// ReSharper disable InheritdocConsiderUsage

// ReSharper disable once CheckNamespace
namespace Ride.Annotations
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class RazorWriteMethodParameterAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorWriteMethodAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorWriteLiteralMethodAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorHelperCommonAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RazorLayoutAttribute : Attribute
    {
    }

    /// <summary>
    /// Applied to the assembly; each instance keeps the single directive string passed to its
    /// constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class RazorDirectiveAttribute : Attribute
    {
        [NotNull]
        public string Directive { get; }

        public RazorDirectiveAttribute([NotNull] string directive) => Directive = directive;
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class RazorPageBaseTypeAttribute : Attribute
    {
        /// <summary>
        /// With this overload PageName is never assigned and stays null, which is why that property
        /// is marked CanBeNull.
        /// </summary>
        public RazorPageBaseTypeAttribute([NotNull] string baseType) => BaseType = baseType;

        /// <summary>
        /// This overload also records a page name, stored without any null check.
        /// </summary>
        public RazorPageBaseTypeAttribute([NotNull] string baseType, string pageName)
        {
            BaseType = baseType;
            PageName = pageName;
        }

        [NotNull]
        public string BaseType { get; }

        [CanBeNull]
        public string PageName { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class RazorInjectionAttribute : Attribute
    {
        /// <summary>
        /// Stores both strings unchanged; together the type name and field name describe one
        /// injection.
        /// </summary>
        public RazorInjectionAttribute([NotNull] string type, [NotNull] string fieldName)
        {
            Type = type;
            FieldName = fieldName;
        }

        [NotNull]
        public string Type { get; }

        [NotNull]
        public string FieldName { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class RazorImportNamespaceAttribute : Attribute
    {
        public RazorImportNamespaceAttribute([NotNull] string name) => Name = name;

        [NotNull]
        public string Name { get; }
    }
}
