using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DipsProject;

/// <summary>
/// An enum value paired with the text shown for it. Each subclass declares one static instance per
/// enum value; every instance made is listed in AllOptions in the order made.
/// </summary>
public abstract class EnumViewModel<TEnum, TSelf>
    where TEnum : struct
    where TSelf : EnumViewModel<TEnum, TSelf>
{
    private static readonly List<TSelf> options = new();

    public readonly TEnum enumValue;

    public string DisplayName { get; }

    protected EnumViewModel(TEnum enumValue, string displayName)
    {
        this.enumValue = enumValue;
        DisplayName = displayName;
        options.Add(convertToSelf());
    }

    protected abstract TSelf convertToSelf();

    public static IEnumerable<TSelf> AllOptions
    {
        get
        {
            MakeInstances();
            return options;
        }
    }

    /// <summary>
    /// The instance declared for the value; throws when the subclass declares none.
    /// </summary>
    public static TSelf FromEnumValue(TEnum value)
    {
        MakeInstances();
        return options.First(o => EqualityComparer<TEnum>.Default.Equals(o.enumValue, value));
    }

    // The subclass's static instances are made by its static constructor, which reading this
    // base type's members does not run by itself.
    private static void MakeInstances() => RuntimeHelpers.RunClassConstructor(typeof(TSelf).TypeHandle);
}
