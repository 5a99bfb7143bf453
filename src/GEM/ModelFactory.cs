/*
 * Contract for factories that build a model of a given type, optionally from arguments.
 */
using System;
using GEM;
using Assets.modules.utils.Json;

namespace GEM {
	public abstract class ModelFactory
	{
		public abstract Object CreateModel(Type type);

		public abstract Object CreateModel(Type type, params Object[] args);
	}
}
