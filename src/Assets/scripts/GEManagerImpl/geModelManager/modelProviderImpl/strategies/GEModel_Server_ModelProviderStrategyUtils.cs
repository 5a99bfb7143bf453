using System;
using System.Reflection;
using Assets.modules.utils.Json;

namespace Assets.Scripts.GEManagerImpl.geModelManager.modelProviderImpl.strategies
{
	/// <summary>
	/// Helpers of the strategies that exchange models with the editor server.
	/// </summary>
	public static class GEModel_Server_ModelProviderStrategyUtils
	{
		/// <summary>
		/// Removes from jsonModel the field that the property writes, found through its
		/// ModelFieldAttribute; a property without one leaves the JSON as it is.
		/// </summary>
		public static void RemoveField(Type modelType, string propertyName, JSONClass jsonModel)
		{
			PropertyInfo property = modelType.GetProperty(propertyName);
			if (property == null)
			{
				return;
			}
			ModelFieldAttribute attr = Attribute.GetCustomAttribute(property, typeof(ModelFieldAttribute), true) as ModelFieldAttribute;
			if (attr == null)
			{
				return;
			}
			jsonModel.Remove(attr.fieldName);
		}
	}
}
