/*
 * Compares types against open generic CSLA and active base definitions. A constructed type is
 * reduced to its generic definition before comparing, so ActiveBusinessBase<Order> matches
 * ActiveBusinessBaseType. IsSameType looks only at the given type, while IsSubclassOf also walks
 * its base chain and counts the type itself as a match.
 */
using System;
using Csla;

namespace OblaVo.ActiveObjects
{
    public class TypeHelper
    {
        public static Type BusinessBaseType = typeof(BusinessBase<>); 
        public static Type BusinessListBaseType = typeof(BusinessListBase<,>); 
        public static Type ReadOnlyBaseType = typeof(ReadOnlyBase<>); 
        public static Type ReadOnlyListBaseType = typeof(ReadOnlyListBase<,>); 
        public static Type RootListBaseType = typeof(RootListBase<,>); 
        public static Type ActiveBusinessBaseType = typeof(ActiveBusinessBase<>); 
        public static Type ActiveBusinessListBaseType = typeof(ActiveBusinessListBase<,>); 
        public static Type ActiveReadOnlyBaseType = typeof(ActiveReadOnlyBase<>); 
        public static Type ActiveReadOnlyListBaseType = typeof(ActiveReadOnlyListBase<,>); 
        public static Type ActiveRootListBaseType = typeof(ActiveRootListBase<,>); 

        /// <summary>
        /// Only the exact level counts: a class deriving from BusinessBase&lt;Order&gt; is not a
        /// CSLA type here, though its base is.
        /// </summary>
        public static bool IsCSLAType(Type t)
        {
            return
                IsSameType(t, BusinessBaseType) ||
                IsSameType(t, BusinessListBaseType) ||
                IsSameType(t, ReadOnlyBaseType) ||
                IsSameType(t, ReadOnlyListBaseType) ||
                IsSameType(t, RootListBaseType);
        }

        /// <summary>
        /// Used as the stop condition when ActiveEventHelper walks a class chain.
        /// </summary>
        public static bool IsActiveType(Type t)
        {
            return
                IsSameType(t, ActiveBusinessBaseType) ||
                IsSameType(t, ActiveBusinessListBaseType) ||
                IsSameType(t, ActiveReadOnlyBaseType) ||
                IsSameType(t, ActiveReadOnlyListBaseType) ||
                IsSameType(t, ActiveRootListBaseType);
        }

        public static bool IsSameType(Type t, Type bt)
        {
            return IsSubclassOf(t, bt, false);
        }
    
        public static bool IsSubclassOf(Type t, Type bt)
        {
            return IsSubclassOf(t, bt, true);
        }
    
        /// <summary>
        /// Example: for class Order : ActiveBusinessBase&lt;Order&gt;, Order is not generic and
        /// differs from the definition, so the recursive form moves to
        /// ActiveBusinessBase&lt;Order&gt;, reduces it to ActiveBusinessBase&lt;&gt; and returns
        /// true, while the non-recursive form returns false at Order. Reaching Object or a null
        /// base ends with false.
        /// </summary>
        private static bool IsSubclassOf(Type t, Type bt, bool recursive)
        {
            if (t == null)
                return false;

            if (t.IsGenericType)
                t = t.GetGenericTypeDefinition();

            if (t == bt) 
                return true;

            if (t == typeof(Object))
                return false;

            return recursive ? IsSubclassOf(t.BaseType, bt) : false;
        }

        public static bool IsActiveBusinessBaseType(Type t)
        {
            return IsSubclassOf(t, ActiveBusinessBaseType);
        }

        public static bool IsActiveBusinessListBaseType(Type t)
        {
            return IsSubclassOf(t, ActiveBusinessListBaseType);
        }

        public static bool IsActiveReadOnlyBaseType(Type t)
        {
            return IsSubclassOf(t, ActiveReadOnlyBaseType);
        }

        public static bool IsActiveReadOnlyListBaseType(Type t)
        {
            return IsSubclassOf(t, ActiveReadOnlyListBaseType);
        }
    }
}
