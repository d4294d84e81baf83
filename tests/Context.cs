using System;
using System.ComponentModel;

/// <summary>
/// The edited object, as a property grid hands it to a type converter.
/// </summary>
class Context : ITypeDescriptorContext
{
    public Context(object instance)
    {
        Instance = instance;
    }

    public object Instance { get; }
    public IContainer Container => null;
    public PropertyDescriptor PropertyDescriptor => null;
    public void OnComponentChanged() { }
    public bool OnComponentChanging() => true;
    public object GetService(Type serviceType) => null;

    /// <summary>
    /// The converter of a property of <paramref name="instance"/>, from its [TypeConverter].
    /// </summary>
    public static TypeConverter Of(object instance, string property)
    {
        return TypeDescriptor.GetProperties(instance)[property].Converter;
    }
}
