/*
 * Finds types by name and reads or writes values in object graphs through dotted property or field
 * paths. GetPath splits a path string into segments, and GetPropertyValue, SetPropertyValue and
 * SetFieldValue then walk them recursively, one member per level. Get builds a ReflectionList by
 * expanding the readable properties of the given types into nested ReflectionProperty entries.
 * Each entry holds the PropertyInfo chain from its root type, which GetValue follows and caches
 * per top-level object. TryFindType keeps a static, lock-guarded cache from name to type.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    ////
    //// Summary:
    ////   Help access to the given object via reflection
    public class ReflectionUtils
    {
        /// <summary>
        /// Shared by all callers, so every access takes a lock on this dictionary; it maps a type
        /// name to the resolved Type or to null.
        /// </summary>
        private static Dictionary<string, Type> m_typeByName = new Dictionary<string, Type>();

        public static bool TryFindType(string typeName, out Type type)
        {
            lock (m_typeByName)
            {
                if (!m_typeByName.TryGetValue(typeName, out type))
                {
                    // Assemblies are scanned in the order GetAssemblies returns them, and the
                    // first that defines the name wins; the name must be namespace-qualified, as
                    // Assembly.GetType expects.
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        type = assembly.GetType(typeName);
                        if (type != null) // type found
                            break;
                    }
                    // A name that was not found is stored as null, so later calls return false at
                    // once, even after a matching assembly loads.
                    m_typeByName.Add(typeName, type); // cache result even if null
                }
            }
            return type != null;
        }

        /// <summary>
        /// The type's own public readable properties come first, then those of each interface.
        /// Because the first name seen wins, a class property hides an interface property with the
        /// same name. Example: a class with Name, implementing an interface with Name and Id,
        /// yields the class's Name plus the interface's Id.
        /// </summary>
        public static List<PropertyInfo> GetPropertyList(Type type)
        {
            List<PropertyInfo> propertyList = new List<PropertyInfo>();

            GetPropertyList(type.GetProperties(), ref propertyList);
            // Picks up members that the type's GetProperties misses: explicitly implemented
            // interface properties, and, when type is an interface, the properties of the
            // interfaces it extends.
            foreach (Type iType in type.GetInterfaces())
                GetPropertyList(iType.GetProperties(), ref propertyList);

            return propertyList;
        }

        private static void GetPropertyList(PropertyInfo[] propertyInfoArr, ref List<PropertyInfo> properties)
        {
            if (propertyInfoArr == null) return;

            foreach (PropertyInfo properInfo in propertyInfoArr)
            {
                // Write-only properties are skipped, and duplicates are judged by name alone, so
                // several indexers named Item collapse into one entry.
                if (properInfo.CanRead
                    && !properties.Any(p => p.Name == properInfo.Name))
                {
                    properties.Add(properInfo);
                }
            }
        }

        /// <summary>
        /// Resolves path[level..] one segment per call: it reads the matching public readable
        /// property and recurses into its value with level + 1. Null is returned when a segment has
        /// no match, a getter throws or an intermediate value is null. A leaf whose value is null
        /// also gives null. Example: path {"A","B"} at level 0 returns o.A.B. o must not be null.
        /// </summary>
        public static object GetPropertyValue(object o, string[] path, int level)
        {
            PropertyInfo[] propInfos = o.GetType().GetProperties();
            if (propInfos == null)
                return null;
            foreach (PropertyInfo pi in propInfos)
            {
                if (pi.CanRead && pi.Name == path[level])
                {
                    object subObj = null;
                    try
                    {
                        subObj = pi.GetValue(o, null);
                    }
                    catch
                    {
                        return null;
                    }
                    if (subObj == null)
                        return null;
                    if (path.Length == level + 1)
                    {
                        return subObj;
                    }
                    return GetPropertyValue(subObj, path, ++level);
                }
            }
            return null;
        }

        /// <summary>
        /// Example: GetPath("Cfg.A.B", 4) drops "Cfg." and returns {"A","B"}. An empty path yields
        /// null. A path no longer than removePrefixLen is split whole, with its prefix kept.
        /// </summary>
        public static string[] GetPath(string path, int removePrefixLen = 0)
        {
            if (path.Length == 0) return null;
            if (removePrefixLen > 0 && path.Length > removePrefixLen) path = path.Substring(removePrefixLen);
            return path.Split(new char[] { '.' });
        }

        /// <summary>
        /// One property reached from a root type through a chain of parent properties, with a type
        /// category worked out on demand and a value cache per root object.
        /// </summary>
        public class ReflectionProperty
        {
            enum PropType
            {
                unknown = 0,
                boolProp = 1,
                numericProp = 2,
                other = 3
            }

            private PropertyInfo PropertyInfo;
            private ReflectionProperty ParentProperty;
            private PropType m_propType = PropType.unknown;

            public string Name
            {
                get { return PropertyInfo.Name; }
            }

            /// <summary>
            /// Joins names down from the root with dots. Example: Bitrate under Video under Stream
            /// gives "Stream.Video.Bitrate".
            /// </summary>
            public string FullName
            {
                get
                {
                    if (ParentProperty == null)
                    {
                        return Name;
                    }
                    else
                    {
                        return ParentProperty.FullName + "." + Name;
                    }
                }
            }

            public string FullTypeString
            {
                get { return PropertyInfo.PropertyType.FullName; }
            }

            /// <summary>
            /// The parent's chain plus this property, in root-to-leaf order; GetValue walks it, and
            /// IsAssignableFrom uses its first entry's declaring type.
            /// </summary>
            internal List<PropertyInfo> PropertyChain = new List<PropertyInfo>();
            /// <summary>
            /// Keyed by the top-level object passed to GetValue, through that object's Equals and
            /// GetHashCode.
            /// </summary>
            private Dictionary<object, object> Cache = new Dictionary<object, object>();

            public ReflectionProperty(PropertyInfo pi, ReflectionProperty parent = null)
            {
                PropertyInfo = pi;
                ParentProperty = parent;
                if (ParentProperty != null)
                    PropertyChain.AddRange(ParentProperty.PropertyChain);
                PropertyChain.Add(PropertyInfo);
            }

            private void GetPropertyType()
            {
                if (PropertyInfo.PropertyType == typeof(bool))
                {
                    m_propType = PropType.boolProp;
                }
                else if (m_numericTypes.Contains(PropertyInfo.PropertyType))
                {
                    m_propType = PropType.numericProp;
                }
                else
                {
                    m_propType = PropType.other;
                }
            }

            public bool IsBool
            {
                get
                {
                    // The category is worked out on first use and then kept, since the property
                    // type cannot change.
                    if (m_propType == PropType.unknown) GetPropertyType();
                    return m_propType == PropType.boolProp;
                }
            }

            public bool IsNumeric
            {
                get
                {
                    if (m_propType == PropType.unknown) GetPropertyType();
                    return m_propType == PropType.numericProp;
                }
            }

            public bool IsSimpleType()
            {
                return IsSimpleType(PropertyInfo.PropertyType);
            }

            public bool IsCollection()
            {
                // Matches any closed IEnumerable<T> by its generic definition's name, so string,
                // which is IEnumerable<char>, counts as a collection here.
                return PropertyInfo.PropertyType.GetInterface(typeof(IEnumerable<>).FullName) != null;
            }

            /// <summary>
            /// Nullable&lt;T&gt; is unwrapped first, so int? counts as simple. Otherwise string,
            /// decimal, primitives and enums are simple, and types such as DateTime or Guid are
            /// not.
            /// </summary>
            public static bool IsSimpleType(Type t)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Nullable<>))
                {
                    return IsSimpleType(t.GetGenericArguments().FirstOrDefault());
                }
                return t.Equals(typeof(string))
                       || t.Equals(typeof(decimal))
                       || t.IsPrimitive
                       || t.IsEnum;
            }

            public bool IsAssignableFrom(object x)
            {
                // True when x's type and the chain's root type are related in either direction,
                // base or derived; x must not be null.
                return PropertyChain[0].DeclaringType.IsAssignableFrom(x.GetType())
                    || x.GetType().IsAssignableFrom(PropertyChain[0].DeclaringType);
            }

            /// <summary>
            /// Only these six integer widths count as numeric; byte, sbyte, float, double and
            /// decimal fall into the other category.
            /// </summary>
            private static Type[] m_numericTypes = new Type[]
            {
                typeof(System.UInt16), typeof(System.Int16),
                typeof(System.UInt32), typeof(System.Int32),
                typeof(System.UInt64), typeof(System.Int64),
            };

            /// <summary>
            /// A cached value is returned without running the getters again, until ClearCache
            /// removes the entry for that object.
            /// </summary>
            public object GetValue(object toolLevelObject)
            {
                object result = null;
                if (Cache.TryGetValue(toolLevelObject, out result))
                {
                    return result;
                }
                result = toolLevelObject;
                foreach (var propInfo in PropertyChain)
                {
                    // A null anywhere along the chain ends the walk with null, and that outcome is
                    // not cached, so the next call reads again.
                    if (result == null)
                    {
                        return null;
                    }
                    result = propInfo.GetValue(result);
                }
                Cache.Add(toolLevelObject, result);
                return result;
            }

            public void ClearCache(object target)
            {
                // Only simple-typed properties drop their entry here; for other properties the
                // cached value stays.
                if (!this.IsSimpleType()) return;
                if (Cache.ContainsKey(target))
                {
                    Cache.Remove(target);
                }
            }
        }

        /// <summary>
        /// Holds the discovered properties under their exact Name and under the lower-cased Name,
        /// for case-sensitive and case-insensitive lookup.
        /// </summary>
        public class ReflectionList
        {
            private Dictionary<string, ReflectionProperty> m_propertiesList = new Dictionary<string, ReflectionProperty>();
            private Dictionary<string, ReflectionProperty> m_propertiesListLowerCase = new Dictionary<string, ReflectionProperty>();

            public IReadOnlyDictionary<string, ReflectionProperty> Properties { get { return m_propertiesList; } }
            public IReadOnlyDictionary<string, ReflectionProperty> PropertiesLowerCase { get { return m_propertiesListLowerCase; } }

            /// <summary>
            /// Keys are the short Name, not FullName. When properties at different depths share a
            /// name, the one added first is kept and later ones are left out.
            /// </summary>
            public void Add(ReflectionProperty p)
            {
                if (!m_propertiesList.ContainsKey(p.Name))
                    m_propertiesList.Add(p.Name, p);

                if (!m_propertiesListLowerCase.ContainsKey(p.Name.ToLower()))
                    m_propertiesListLowerCase.Add(p.Name.ToLower(), p);
            }
        }

        /// <summary>
        /// Lists each type's readable properties and, depth first, the properties nested under
        /// complex non-collection ones. A property whose type equals the type being listed is not
        /// expanded.
        /// </summary>
        public static ReflectionList Get(params Type[] types)
        {
            ReflectionList reflectionList = new ReflectionList();

            foreach (Type type in types)
            {
                foreach (PropertyInfo prop in GetPropertyList(type))
                {
                    ReflectionProperty reflectionProperty = new ReflectionProperty(prop);
                    reflectionList.Add(reflectionProperty);
                    if (!reflectionProperty.IsSimpleType()
                        && !reflectionProperty.IsCollection()
                        && prop.PropertyType != type)
                    {
                        // recursion
                        GetAllPossibleProperties(prop.PropertyType, reflectionList, reflectionProperty);
                    }
                }
            }

            return reflectionList;
        }

        private static void GetAllPossibleProperties(Type type, ReflectionList dict, ReflectionProperty parent = null)
        {
            foreach (PropertyInfo prop in GetPropertyList(type))
            {
                // Skips any property whose type is assignable to or from a type already in the
                // parent chain, which stops cycles such as a child pointing back to its owner;
                // object-typed properties are dropped too.
                if (parent != null && parent.PropertyChain.Any(p => p.PropertyType.IsAssignableFrom(prop.PropertyType) || prop.PropertyType.IsAssignableFrom(p.PropertyType))) continue;
                // Under a parent, complex types whose full name starts with "System." are neither
                // listed nor expanded, for example a DateTime member.
                if (parent != null && !ReflectionProperty.IsSimpleType(prop.PropertyType) && prop.PropertyType.FullName.StartsWith("System.")) continue;
                ReflectionProperty reflectionProperty = new ReflectionProperty(prop, parent);
                dict.Add(reflectionProperty);
                if (!reflectionProperty.IsSimpleType() && !reflectionProperty.IsCollection())
                {
                    // recursion
                    GetAllPossibleProperties(prop.PropertyType, dict, reflectionProperty);
                }
            }
        }

        /// <summary>
        /// Walks the path like GetPropertyValue and, at the last segment, assigns val through the
        /// setter and returns true. It returns false for an unmatched segment, a null intermediate
        /// value or a leaf without a setter. Getter exceptions propagate here, and SetValue throws
        /// if val does not fit the property type.
        /// </summary>
        public static bool SetPropertyValue(object o, object val, string[] path, int level)
        {
            PropertyInfo[] propInfos = o.GetType().GetProperties();
            if (propInfos == null)
                return false;
            foreach (PropertyInfo pi in propInfos)
            {
                if (pi.CanRead && pi.Name == path[level])
                {
                    object subObj = pi.GetValue(o, null);
                    if (subObj == null && path.Length != level + 1)
                        return false;
                    if (path.Length == level + 1)
                    {
                        if (pi.CanWrite)
                        {
                            pi.SetValue(o, val);
                            return true;
                        }
                    }
                    else
                        return SetPropertyValue(subObj, val, path, ++level);
                }
            }
            return false;
        }


        /// <summary>
        /// Same walk over the runtime type's fields, static and private included; private fields
        /// declared in base classes are not returned by GetFields, so they cannot be reached.
        /// </summary>
        public static bool SetFieldValue(object o, object val, string[] path, int level)
        {
            FieldInfo[] fieldInfos = o.GetType().GetFields(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (fieldInfos == null)
                return false;
            foreach (FieldInfo field in fieldInfos)
            {
                if (field.FieldType == null)
                    continue;
                // Skips fields of delegate types, such as event backing fields, whose base type is
                // MulticastDelegate.
                if (field.FieldType.BaseType != null && field.FieldType.BaseType.FullName.Contains("Delegate"))
                    continue;
                if (field.Name == path[level])
                {
                    object subObj = field.GetValue(o);
                    if (subObj == null && path.Length != level + 1)
                        return false;
                    if (path.Length == level + 1)
                    {
                        field.SetValue(o, val);
                        return true;
                    }
                    else
                        return SetFieldValue(subObj, val, path, ++level);
                }
            }
            return false;
        }
    }
}
