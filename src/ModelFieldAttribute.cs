/*
 * Attribute naming the serialized field that a member maps to.
 */
using System;

public class ModelFieldAttribute : Attribute
{
	public ModelFieldAttribute(string fieldName)
	{
		this.fieldName = fieldName;
	}
	public string fieldName { get; private set; }
}
