/*
 * Model factory that builds any type through Activator.CreateInstance, using either the
 * parameterless constructor or the one matching args.
 */
using System;

namespace GEM
{
	public class CommonGEModelFactory : ModelFactory
	{
		public CommonGEModelFactory()
		{
		}

		public override object CreateModel(Type type)
		{
			return Activator.CreateInstance(type);
		}

		public override object CreateModel(Type type, object[] args)
		{
			return Activator.CreateInstance(type, args);
		}
	}
}
