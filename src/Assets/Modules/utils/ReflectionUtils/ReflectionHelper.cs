/*
 * Maps model properties marked with ModelFieldAttribute to the attribute's field name, and
 * converts single property values to and from transportable forms. GetModelPropertyInfo fills
 * three dictionaries that share the same keys. The two value methods pick a conversion by property
 * type: primitive, string and DateTime are checked first, and binary serialization is the
 * fallback.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.modules.utils.DateUtils;
using Assets.modules.utils.Serializer;
using UnityEngine;

namespace Assets.modules.utils.ReflectionUtils
{
    public class ReflectionHelper
    {
        public static void GetModelPropertyInfo(Type modelType, 
		        out Dictionary<string, System.Type> modelPropertyTypes, 
		        out Dictionary<string, MethodInfo> modelPropertySetters, 
		        out Dictionary<string, MethodInfo> modelPropertyGetters)
        {
			modelPropertyTypes = new Dictionary<string, Type>();
			modelPropertySetters = new Dictionary<string, MethodInfo>();
			modelPropertyGetters = new Dictionary<string, MethodInfo>();
	        PropertyInfo[] modelProperties = modelType.GetProperties();
            foreach (PropertyInfo itemPropertyInfo in modelProperties)
            {
	            // The inherit flag is true, so an attribute on an overridden base property also
	            // counts.
	            Attribute attribute = Attribute.GetCustomAttribute(itemPropertyInfo, typeof (ModelFieldAttribute), true);
                if (attribute == null)
                {
                    continue;
                }
				string fieldName = (attribute as ModelFieldAttribute).fieldName;
				
				if (string.IsNullOrEmpty(fieldName)) 
				{
					Debug.LogWarning(string.Format("filedName in GEModelFieldAttribute is null or empty! modelType:{0} prName:{1}", modelType.Name, itemPropertyInfo.Name));
					continue;
				}

	            // Properties missing either accessor are skipped without a warning, unlike those
	            // with an empty field name.
	            if (!itemPropertyInfo.CanWrite || !itemPropertyInfo.CanRead)
	            {
					continue;
	            }

	            // On a duplicate field name the types dictionary throws first, so neither accessor
	            // is added. All three dictionaries keep identical keys, and the first property
	            // with that name wins.
	            try 
				{
					modelPropertyTypes.Add (fieldName, itemPropertyInfo.PropertyType);
					modelPropertySetters.Add (fieldName, itemPropertyInfo.GetSetMethod());
					modelPropertyGetters.Add (fieldName, itemPropertyInfo.GetGetMethod());
				} 
				catch (Exception exception) 
				{
					Debug.LogWarning(string.Format("more that one properties have one GEModelFieldAttribute::fieldName! modelType:{0} prName:{1} fieldName:{2}", modelType.Name, itemPropertyInfo.Name, fieldName));
				    Debug.LogException(exception);
				}
            }
			
			if (modelPropertyTypes.Count <= 0) 
			{
				Debug.LogWarning (string.Format("modelPropertyTypes.Count <= 0! modelType: {0}", modelType.Name));
			}
        }

		public static string GetPropertyValueAsString(object dataObject, PropertyInfo propertyInfo)
		{
		    object value = propertyInfo.GetValue(dataObject, null);
            if (value == null)
                return null;
		    // String is caught here because it is also serializable and would otherwise reach the
		    // serializer. DateTime likewise gets its own branch ahead of IsSerializable.
		    if (propertyInfo.PropertyType.IsPrimitive || value is string)
		    {
		        return value.ToString();
		    }
		    if (value is DateTime)
		    {
                return TimeSpanUtil.GetUtcOffset((DateTime)value).ToString();
		    }
            // Other values, such as decimals or enums, land here. A type that is not serializable
            // yields null, just like a null value.
            if (propertyInfo.PropertyType.IsSerializable)
			    return StreamSerializer.Serialize(value);
		    return null;
		}
		
	    /// <summary>
	    /// Primitives are converted with Convert.ChangeType. For a DateTime property, data must be
	    /// a number, or numeric string, of milliseconds since the Unix epoch, or null for the epoch itself.
	    /// </summary>
	    public static void SetPropertyValueFromString(object dataObject, PropertyInfo propertyInfo, object data)
	    {
            if (propertyInfo.PropertyType.IsPrimitive) 
			{
                // Text is parsed, so "12" fits an int property, but "300" into a byte throws
                // OverflowException and null throws InvalidCastException.
                object valueAsPrimitiveDataType = System.Convert.ChangeType(data, propertyInfo.PropertyType);
                propertyInfo.SetValue(dataObject, valueAsPrimitiveDataType, null);
            }
            else if (propertyInfo.PropertyType == typeof(DateTime))
            {
                // The cast to long drops fractional milliseconds, so "1500.9" becomes 1500.
                propertyInfo.SetValue(dataObject, data == null ? TimeSpanUtil.UnixEpoch : TimeSpanUtil.FromMillisecondsSinceUnixEpoch((long)System.Convert.ToDouble(data)), null);
            }
            else if (propertyInfo.PropertyType == typeof(string))
            {
                // Data is assigned as given, so it must already be a string or null.
                propertyInfo.SetValue(dataObject, data, null);
            }
            else if (propertyInfo.PropertyType.IsSerializable)
            {
                // Non-null data must be a base64 string. A property type that matches no branch is
                // left unchanged.
                propertyInfo.SetValue(dataObject, data == null ? null : StreamSerializer.DeserializeFromBase64((string)data), null);
            }
	    }
    }
}
