/*
 * Reads a named property through TypeDescriptor. GetPropertyValue returns null both for a missing
 * property and for a null value, while AssignPropertyValue returns false only when the property
 * does not exist.
 */
using System.ComponentModel;

namespace OblaVo.ActiveObjects
{
    public class ReflectionHelper
    {
        public static object GetPropertyValue(object target, string propertyName)
        {
            PropertyDescriptor pd = TypeDescriptor.GetProperties(target.GetType())[propertyName];

            if (pd != null)
                return pd.GetValue(target);
            else
                return null;
        }

        public static bool AssignPropertyValue(object target, string propertyName, ref object value)
        {
            PropertyDescriptor pd = TypeDescriptor.GetProperties(target.GetType())[propertyName];

            if (pd != null)
            {
                value = pd.GetValue(target);

                return true;
            }

            return false;
        }
    }
}
