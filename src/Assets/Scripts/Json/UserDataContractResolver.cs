/*
 * Json.NET contract resolver that keeps only fields and properties whose type matches an
 * allow-list. The list covers primitives, string, enums, IntVector2 and the Unity vectors, plus
 * any type that is or implements IList<> or IDictionary<,>. Members of other types, and members
 * that are neither fields nor properties, are dropped.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class UserDataContractResolver : DefaultContractResolver
{
	public UserDataContractResolver()
	{
		// With this set to false, types marked [Serializable] are resolved by their fields,
		// including private ones.
		base.IgnoreSerializableAttribute = false;
	}

	private static Type[] _serializableTypes = new Type[] 
	{ 
		// Generic .NET and Unity types.
		typeof(Int32),
		typeof(UInt32),
		typeof(Int64),
		typeof(UInt64),
		typeof(Single),
		typeof(Double),
		typeof(String),
		typeof(Byte),
		typeof(Boolean),
		typeof(Decimal),
		typeof(SByte),
		typeof(Int16),
		typeof(UInt16),
		typeof(Char), 
		typeof(Enum),
		typeof(IList<>),
		typeof(IDictionary<,>),
		
		// Our types.
		typeof(IntVector2),
		typeof(Vector2),
		typeof(Vector3),
		typeof(Vector4),
	};
	
	protected override List<MemberInfo> GetSerializableMembers(Type objectType)
	{
		var members = base.GetSerializableMembers(objectType);
		
		return members.Where(x =>
		{
			var type = GetUnderlyingType(x);
			return ShouldSerialize(type);		
		})
		.ToList();
	}
	
	private static Type GetUnderlyingType(MemberInfo member)
	{
		switch (member.MemberType)
		{
			case MemberTypes.Field:
				return ((FieldInfo)member).FieldType;
				
			case MemberTypes.Property:
				return ((PropertyInfo)member).PropertyType;
				
			default:
				return null;
		}
	}
	
	private bool ShouldSerialize(Type type)
	{
		if (type == null)
		{
			return false;
		}
		
		foreach (Type serializableType in UserDataContractResolver._serializableTypes)
		{
			// Closed types pass through IsAssignableFrom, so any enum matches typeof(Enum). Open
			// generic entries are matched through the type's interfaces or the type itself:
			// List<int> implements IList<int>, whose definition is IList<>.
			if (serializableType.IsAssignableFrom(type) || serializableType.IsGenericTypeDefinition &&
				type.GetInterfaces().Concat(new[] { type }).Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == serializableType))
			{
				return true;
			}
		}
		
		return false;
	}
}
