/*
 * Reflection helpers that sort types into basic or not, call static methods and constructors by
 * type name, and read or write properties by name. SetNestedProperty follows a dotted path such as
 * "Address.City" down through property values and then sets the last property on the object that
 * owns it, converting the value to that property's type first.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Lantadex.Common.Reflection
{
	public class ClassUtils
	{
		private ClassUtils()
		{
		}

		public static bool IsBasicType(Type t)
		{
			// A null type is counted as basic, as are primitives, string, decimal and DateTime.
			return t == null || (
				t.IsPrimitive || t.Equals(typeof(string)) || t.Equals(typeof(decimal)) || t.Equals(typeof(DateTime)));
		}

		public static object InvokeStaticMethod(string className, string methodName, object[] parameters) 
		{
			// Type.GetType finds types outside the calling assembly and the core library only when
			// given an assembly-qualified name.
			Type type = Type.GetType(className);
			// Looks the method up by name alone, so only a public method is found.
			MethodInfo   method = type.GetMethod(methodName);

			// The null target makes this a static call.
			return method.Invoke(null, BindingFlags.Static, null, parameters, CultureInfo.CurrentCulture);
		}

		public static object CreateObject(string className, object[] parameters) 
		{
			Type type = Type.GetType(className);
			// Activator chooses the constructor whose parameters fit the given arguments.
			return Activator.CreateInstance(type, parameters);
		}

		/// <summary>
		/// A Utility used to grab a given property from an object, without having to catch any kind of errors.
		/// </summary>
		public static object GetProperty(object obj, string propertyName, bool returnNullIfPropertyNotAccessible)
		{
			// Only public properties are found.
			PropertyInfo property = obj.GetType().GetProperty(propertyName);//null if not found
			if (property == null && returnNullIfPropertyNotAccessible)
				return null;
			return property.GetValue(obj, null);
		}

		/// <summary>
		/// Will set the property value on the object, resolving nested classes as necessary
		/// </summary>
		public static void SetNestedProperty(object dataObject, string propertyName, object val)
		{
			// For "Address.City" the loop first reads Address, then finds City on the Address
			// type; it ends with pi as City and parentObject as the Address value, which is what
			// gets set.
			string[] names = propertyName.Split('.');
			PropertyInfo pi = null;
			Type type = dataObject.GetType();
			object parentObject = null;

			if (names.Length > 1)
			{
				for (int i=0; i < names.Length; i++)
				{
					string name = names[i];
					pi = type.GetProperty(name);
					if (pi == null)
					{
						// An unknown name leaves pi null, which leads to the exception below.
						break;
					}
					parentObject = dataObject;
					dataObject = pi.GetValue(dataObject, new object[0]);
					// The declared property type is used for the next lookup rather than the
					// runtime type of the value.
					type = pi.PropertyType;
				}
			}
			else
			{
				pi = type.GetProperty(propertyName);
				parentObject = dataObject;
			}

			if (pi == null)
			{
				throw new ApplicationException("The property '" + propertyName + "' does not exist on the class '" + type.AssemblyQualifiedName);
			}

			if (parentObject != null)
			{
				if (val != null)
				{
					// Converts, for example, the string "42" to an int property's type; a null
					// value is passed through unconverted.
					val = System.Convert.ChangeType(val, pi.PropertyType);
				}
				pi.SetValue(parentObject, val, null);
			}
		}
	}
}
