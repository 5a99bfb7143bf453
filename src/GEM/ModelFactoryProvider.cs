/*
 * Returns the model factory for a model type from a registry keyed by type, falling back to a
 * shared CommonGEModelFactory when there is no entry or the entry is null.
 */
using System;
using System.Collections.Generic;

namespace GEM {
    public class ModelFactoryProvider {
        Dictionary<Type, ModelFactory> factories;
        ModelFactory defaultFactory;

        public ModelFactoryProvider() {
            factories = new Dictionary<Type, ModelFactory>();
            defaultFactory = new CommonGEModelFactory();
        }

        public ModelFactoryProvider(Dictionary<Type, ModelFactory> factories) {
            // Copies the given map, so later changes to the caller's dictionary do not affect
            // lookups.
            this.factories = new Dictionary<Type, ModelFactory>(factories);
            defaultFactory = new CommonGEModelFactory();
        }

        public void AddFactory(Type type, ModelFactory factory) {
            // Throws ArgumentException if the type is already registered; AddOrOverrideFactory
            // replaces the entry instead.
            factories.Add(type, factory);
        }

        public void AddOrOverrideFactory(Type type, ModelFactory factory) {
            factories[type] = factory;
        }

        public ModelFactory GetModelFactory(Type modelType) {
            ModelFactory result = null; 
            // Lookup is by exact Type, so a subclass of a registered type gets the default
            // factory.
            factories.TryGetValue(modelType, out result);
            return result != null ? result : defaultFactory;
        }
    }
}
