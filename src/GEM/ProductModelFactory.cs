/*
 * Builds ProductModel instances from exactly two arguments, an int id and a string name, and
 * ignores the type argument. Names found in dynamicProductNames get a
 * DynamicProductModificationsBehaviour, and every other name gets a
 * SimpleProductModificationsBehaviour. The overload without args throws in every case.
 */
using System;
using System.Collections.Generic;

namespace GEM
{
	public class ProductModelFactory : ModelFactory
	{
		private HashSet<string> dynamicProductNames;

		public ProductModelFactory()
		{
			dynamicProductNames = new HashSet<string>()
			{
				"TODO",
			};
		}

		public override object CreateModel(Type type)
		{
			throw new NotSupportedException("ProductModelFactory.CreateModel requires 2 parameters");
		}

		public override object CreateModel(Type type, object[] args)
		{
			if (args.Length != 2)
			{
				throw new NotSupportedException("ProductModelFactory.CreateModel requires 2 parameters");
			}
			// The unboxing cast throws InvalidCastException unless args[0] is a boxed int; a boxed
			// long, for example, fails.
			var productId = (int)args[0];
			var productName = (string)args[1];

			ProductModificationsBehaviour productModificationsBehaviour;
			
			if (dynamicProductNames.Contains(productName))
			{
				productModificationsBehaviour = new DynamicProductModificationsBehaviour();
			}
			else
			{
				productModificationsBehaviour = new SimpleProductModificationsBehaviour();
			}

			return new ProductModel(productId, productName, productModificationsBehaviour);
		}
	}
}
