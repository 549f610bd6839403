using System;
using System.Reflection;
using System.Reflection.Emit;

/// <summary>
/// Compiles fast property access into the delegates of Delegates.cs.
/// </summary>
public static class DynamicMethodCompiler
{
    /// <summary>
    /// A delegate that reads the property from a source of the given type and returns its value
    /// boxed. Throws when the property is null or has no getter.
    /// </summary>
    public static GetHandler CreateGetHandler(Type type, PropertyInfo propertyInfo)
    {
        MethodInfo getter = propertyInfo.GetGetMethod(true);
        if (getter == null)
            throw new ArgumentException("The property " + propertyInfo.Name + " has no getter.", "propertyInfo");

        DynamicMethod method = new DynamicMethod("Get" + propertyInfo.Name, typeof(object), new Type[] { typeof(object) }, type, true);
        ILGenerator il = method.GetILGenerator();

        // A static getter takes no instance.
        if (!getter.IsStatic)
        {
            il.Emit(OpCodes.Ldarg_0);
            if (type.IsValueType)
                il.Emit(OpCodes.Unbox, type);
            else
                il.Emit(OpCodes.Castclass, type);
        }
        il.Emit(getter.IsVirtual && !type.IsValueType ? OpCodes.Callvirt : OpCodes.Call, getter);
        if (propertyInfo.PropertyType.IsValueType)
            il.Emit(OpCodes.Box, propertyInfo.PropertyType);
        il.Emit(OpCodes.Ret);

        return (GetHandler)method.CreateDelegate(typeof(GetHandler));
    }
}
