#region Using Directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections;
using MineTro.Utils.Logging;

#endregion

namespace MineTro.Utils {
	
	/// <summary>
	/// Groups methods for cloning objects.
	/// </summary>
	public static class ObjectCloner {
		/// <summary>
		/// Clones an object. The type of clone depends in the object implements the internal
		/// <see cref="IDeepCloneable"/> interface and the <paramref name="deepClone"/> value.
		/// </summary>
		/// <param name="obj">The object to be cloned.</param>
		/// <returns>The cloned object.</returns>
		public static object Clone(object obj) {
			return Clone(obj, false);
		}

		/// <summary>
		/// Clones an object. The type of clone depends in the object implements the internal
		/// <see cref="IDeepCloneable"/> interface and the <paramref name="deepClone"/> value.
		/// </summary>
		/// <param name="obj">The object to be cloned.</param>
		/// <param name="deepClone">true value specifies deep cloning, otherwise
		/// the cloning method does the minimum.</param>
		/// <returns>The cloned object.</returns>
		public static object Clone(object obj, bool deepClone) {
			return Clone(obj, deepClone, false);
		}

		/// <summary>
		/// Clones an object and specify if the top most deepcloneable objects stays in its type.
		/// The type of clone depends in the object implements the internal
		/// <see cref="IDeepCloneable"/> interface and the <paramref name="deepClone"/> value.
		/// </summary>
		/// <param name="obj">The object to be cloned.</param>
		/// <param name="deepClone">true value specifies deep cloning, otherwise
		/// the cloning method does the minimum.</param>
		/// <param name="ignoreTopLevelIDeepcloneableImplementation">specify if
		/// the top deepcloneable object will returned in the same implementing
		/// type. With false, the returning object will be the object itself,
		/// as in <see cref="IDeepCloneable.Clone(bool)"/>.</param>
		/// <returns>The cloned object.</returns>
		public static object Clone(object obj, bool deepClone, bool ignoreTopLevelIDeepcloneableImplementation) {
			if(obj == null)
				return obj;

			Type type = obj.GetType();
			// Value types and strings are returned unchanged rather than copied.
			if(type.IsValueType || type == typeof(string))
				return obj;

			// A type marked NonCloned yields null, not the original, so the clone holds null in
			// that slot.
			if(type.IsDefined(typeNonClonedAttribute, true))
				return null;

			// The flag only affects this top level. Nested values go through GetClonedValue, which
			// always prefers IDeepCloneable, so an IDeepCloneable.Clone implementation can call
			// back here without recursing into itself.
			if((type.GetInterface(typeof(IDeepCloneable).FullName) == null) || ignoreTopLevelIDeepcloneableImplementation) {
				// An object met again while its clone is being filled, as through a back
				// reference, gets that same clone.
				object retVal;
				if(clones != null && clones.TryGetValue(obj, out retVal))
					return retVal;
				bool outermost = clones == null;
				if(outermost)
					clones = new ConditionalWeakTable<object, object>();
				try {
					// Passing true allows a non-public parameterless constructor; a type without
					// any parameterless constructor throws MissingMethodException.
					retVal = Activator.CreateInstance(type, true);
					clones.Add(obj, retVal);
					// Fields are copied before properties, so a [CloneProperty] setter runs last
					// and can overwrite what the field copy wrote.
					CloneFields(obj, retVal, deepClone);
					CloneProperties(obj, retVal, deepClone);
					return retVal;
				} finally {
					if(outermost)
						clones = null;
				}
			}

			return (obj as IDeepCloneable).Clone(deepClone);
		}

		static IEnumerable<Type> GetAllBaseTypes(Type type) {
			Type baseType = type.BaseType;
			while(baseType != null) {
				yield return baseType;
				baseType = baseType.BaseType;
			}
		}

		static void CloneFields(object obj, object clone, bool deepClone) {
			Type type = obj.GetType();
			List<Type> types = new List<Type>();
			types.Add(type);
			types.AddRange(GetAllBaseTypes(type));
			// Base types come first: [Derived, Base, Object] becomes [Object, Base, Derived]. Each
			// level is walked because private fields of a base type are not returned when querying
			// the derived type.
			types.Reverse();

			foreach(var currentType in types) {
				FieldInfo[] infos = currentType.GetFields(
					BindingFlags.Public |
					BindingFlags.NonPublic |
					BindingFlags.Instance |
					BindingFlags.DeclaredOnly
				);

				foreach(FieldInfo info in infos) {
					if(info.IsDefined(typeNonClonedAttribute, true))
						continue;

					if(info.FieldType.IsDefined(typeNonClonedAttribute, true))
						continue;

					Type infoType = info.FieldType;
					string infoName = info.Name;

					if(IgnoreItem(currentType, infoType, infoName))
						continue;

					object sourceValue = info.GetValue(obj);
					Type interfaceType = info.FieldType.GetInterface("System.Collections.IList", true);
					// For list fields the clone's own list instance, created by its constructor,
					// is filled rather than replaced. If the constructor leaves it null, the field
					// is logged and skipped. Arrays are excluded here and copied by
					// GetClonedValue.
					if(deepClone && (interfaceType != null) && (sourceValue != null) && !(sourceValue is Array)) {
						// if field is a list, we should allocate it otherwise the
						// caller responsibility to do that
						IList sourceList = sourceValue as IList;
						IList list = info.GetValue(clone) as IList;

						if(list == null) {
							Logger.Shared.Log(LogSeverity.O5_Error,
								string.Format("deepcloning object - trying to populate the list field {0} in class {1} with values but the list is null", info.Name, currentType.Name),
								"ignoring list field");
							continue;
						}

						CloneList(sourceList, list, deepClone);
						continue;
					}

					// In shallow mode references are shared, except IDeepCloneable values, which
					// still get Clone(false).
					info.SetValue(clone, GetClonedValue(sourceValue, deepClone));
				}
			}
		}

		static void CloneProperties(object obj, object clone, bool deepClone) {
			Type type = obj.GetType();
			List<Type> types = new List<Type>();
			types.Add(type);
			types.AddRange(GetAllBaseTypes(type));
			types.Reverse();

			foreach(var currentType in types) {
				PropertyInfo[] infos = currentType.GetProperties(
					BindingFlags.Public |
					BindingFlags.NonPublic |
					BindingFlags.Instance |
					BindingFlags.DeclaredOnly
				);

				foreach(PropertyInfo info in infos) {
					// Only properties marked [CloneProperty] are copied; ones lacking a getter or
					// setter are logged and skipped.
					if(!info.IsDefined(typeCloneProperty, true))
						continue;

					if(!info.CanRead || !info.CanWrite) {
						Logger.Shared.Log(LogSeverity.O5_Error,
							"property defines ClonePropertyAttribute but is not read AND writeable",
							info.ToString(),
							"ignoring property");
						continue;
					}

					Type infoType = info.PropertyType;
					string infoName = info.Name;

					if(IgnoreItem(currentType, infoType, infoName))
						continue;

					object sourceValue = info.GetValue(obj, null);
					Type interfaceType = info.PropertyType.GetInterface("System.Collections.IList", true);
					if((interfaceType != null) && (sourceValue != null) && (deepClone != false)) {
						// if field is a list, we should allocate it otherwise the
						// caller responsibility to do that
						IList sourceList = sourceValue as IList;
						IList list = info.GetValue(clone, null) as IList;

						if(list == null) {
							Logger.Shared.Log(LogSeverity.O5_Error,
								string.Format("deepcloning object - trying to populate the list field {0} in class {1} with values but the list is null", info.Name, currentType.Name),
								"ignoring list field");
							continue;
						}

						CloneList(sourceList, list, deepClone);
						continue;
					}

					info.SetValue(clone, GetClonedValue(sourceValue, deepClone), null);
				}
			}
		}

		static bool IgnoreItem(Type type, Type fieldType, string fieldName) {
			// ignore delegates declared as NonClonedAttribute
			if(fieldType.IsSubclassOf(typeDelegate)) {
				var eventInfo = type.GetEvent(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if(eventInfo != null && eventInfo.IsDefined(typeNonClonedAttribute, true)) {
					return true;
				}
			}

			return false;
		}

		static void CloneList(IList sourceList, IList list, bool deepClone) {
			// populate list with objects
			for(int j = 0; j < sourceList.Count; j++) {
				object item = sourceList[j];

				// Null and NonCloned items are dropped, so the cloned list can be shorter than the
				// source.
				if(item == null)
					continue;

				Type itemType = item.GetType();
				if(itemType.IsDefined(typeNonClonedAttribute, true))
					continue;

				if(item.GetType().GetInterface(typeof(IDeepCloneable).FullName) != null) {
					// IDeepCloneable items clone themselves even when deepClone is false.
					list.Add((item as IDeepCloneable).Clone(deepClone));
					continue;
				}

				list.Add(GetClonedValue(item, deepClone));
			}
		}

		static object GetClonedValue(object value, bool deepClone) {
			if(value == null)
				return value;

			Type type = value.GetType();
			if(type.IsValueType || type == typeof(string))
				return value;

			if((type.GetInterface(typeof(IDeepCloneable).FullName) != null))
				return (value as IDeepCloneable).Clone(deepClone);

			if(deepClone && (value is Array)) {
				Array array = value as Array;
				// A new one-dimensional array of the same element type and length, each element
				// cloned recursively.
				Array clone = Array.CreateInstance(type.GetElementType(), array.Length);
				for(int i = 0; i < array.Length; i++) {
					object elem = GetClonedValue(array.GetValue(i), deepClone);
					clone.SetValue(elem, i);
				}
				return clone;
			}

			if(deepClone) {
				// Within one clone, references to one object point at one copy.
				return Clone(value, deepClone);
			}

			return value;
		}

		// The clones made so far by the clone under way on this thread.
		[ThreadStatic]
		static ConditionalWeakTable<object, object> clones;

		static Type typeNonClonedAttribute = typeof(NonClonedAttribute);
		static Type typeDelegate = typeof(Delegate);
		static Type typeCloneProperty = typeof(ClonePropertyAttribute);
	}

	/// <summary>
	/// Specifies member which should not be cloned with ObjectCloner class's
	/// clonning methods.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Event, Inherited = true, AllowMultiple = false)]
	public sealed class NonClonedAttribute : Attribute {
		/// <summary>
		/// Initializes a new instance of <see cref="NonClonedAttribute"/>.
		/// </summary>
		public NonClonedAttribute() { }
	}

	/// <summary>
	/// Specifies members which should be cloned with ObjectCloner's clonning methods.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class ClonePropertyAttribute : Attribute {
		/// <summary>
		/// Initalizes a new instance of <see cref="ClonePropertyAttribute"/>.
		/// </summary>
		public ClonePropertyAttribute() { }
	}
}
