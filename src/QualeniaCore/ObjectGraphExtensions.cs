/*
 * Collects objects of a type by walking an object graph through reflection. Collections are
 * entered through their items, other objects through their instance fields at every level of the
 * type chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace QualeniaCore
{
    public static class ObjectGraphExtensions
    {
        /// <summary>
        /// Every object of type T reachable from root through fields and collection items, root
        /// included, each once, in the order met.
        /// </summary>
        public static List<T> FindAllInstances<T>(this object root)
        {
            var found = new List<T>();
            // Reference equality makes each distinct object count once even when Equals is
            // overridden, and lets cycles end.
            var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
            Visit(root, found, visited);
            return found;
        }

        private static void Visit<T>(object node, List<T> found, HashSet<object> visited)
        {
            if (node == null || IsLeaf(node.GetType()))
            {
                return;
            }
            // Value types are not tracked, because a box is a new reference each time. A struct
            // reached twice is visited twice.
            if (!node.GetType().IsValueType && !visited.Add(node))
            {
                return;
            }
            if (node is T match)
            {
                found.Add(match);
            }
            // A collection's own fields are not walked. Dictionary items are KeyValuePair structs,
            // whose key and value are reached through their fields.
            if (node is IEnumerable items)
            {
                foreach (var item in items)
                {
                    Visit(item, found, visited);
                }
                return;
            }
            for (var type = node.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsLeaf(field.FieldType) || field.FieldType == typeof(object))
                    {
                        Visit(field.GetValue(node), found, visited);
                    }
                }
            }
        }

        private static bool IsLeaf(Type type)
        {
            // Strings, Type and Delegate count as leaves, so their characters, reflection metadata
            // and delegate targets are never walked.
            return type.IsPrimitive || type.IsEnum || type.IsPointer || type == typeof(string) || type == typeof(decimal)
                   || typeof(Type).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type);
        }
    }
}
