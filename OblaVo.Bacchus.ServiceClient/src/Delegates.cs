/// <summary>
/// Delegate types for untyped getting, setting and parameterless object creation.
/// </summary>
public delegate object GetHandler(object source);

public delegate object InstantiateObjectHandler();

public delegate void SetHandler(object source, object value);
