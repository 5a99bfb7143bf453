/*
 * Holds a dictionary of PropertyInfo objects keyed by string.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Assets.modules.utils.ReflectionUtils
{
	public class ObjectPropertiesInfoModel
	{
        public Dictionary<string, PropertyInfo> ModelPropertyTyps;
	}
}
