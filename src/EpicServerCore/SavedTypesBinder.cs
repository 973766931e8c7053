using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;

namespace EpicServerCore
{
	/// <summary>
	/// Lets a BinaryFormatter build only the types a save holds when it reads one back: the game's
	/// own types, ImmutableLists and arrays of them, strings and primitives. Any other type named in
	/// the stream is refused before an object of it is made.
	/// </summary>
	public sealed class SavedTypesBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (type == null || !IsSavedType(type))
			{
				throw new SerializationException("Type '" + typeName + "' is not a saved game type.");
			}

			return type;
		}

		private static bool IsSavedType(Type type)
		{
			if (type.IsArray)
			{
				return IsSavedType(type.GetElementType());
			}

			if (type.IsGenericType)
			{
				return type.GetGenericTypeDefinition() == typeof(ImmutableList<>) && type.GetGenericArguments().All(IsSavedType);
			}

			return type.Assembly == typeof(SavedTypesBinder).Assembly || type.IsPrimitive || type == typeof(string);
		}
	}
}
