/*
 * Creates in-game resources by looking up a factory by the model's type string. The lookup map is
 * built from the inspector list on first use, so later list changes are not picked up, and two
 * factories with the same type make Dictionary.Add throw while the map is built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame {
    public class InGameResourceFactoryController : MonoBehaviour {
        public List<InGameResourceFactory> _inGameResourceFactories;

        private Dictionary<String, InGameResourceFactory> _inGmaeResourceFactoryMap;
        private Dictionary<String, InGameResourceFactory> inGameResourceFactoryMap {
			get {
				if(_inGmaeResourceFactoryMap == null) {
					_inGmaeResourceFactoryMap = new Dictionary<string, InGameResourceFactory>();
					_inGameResourceFactories.ForEach(rFactory => {
						_inGmaeResourceFactoryMap.Add(rFactory.InGameResourceType, rFactory);
					});
				}
				return _inGmaeResourceFactoryMap;
			}
		}

        public InGameResource createInGameResource(InGameResourceModel inGameResourceModel) {
            InGameResourceFactory _resourceFactory = null;
            bool isInMap = inGameResourceFactoryMap.TryGetValue(inGameResourceModel.Type, out _resourceFactory);
            // Unknown types log an error and yield null rather than throwing.
            if(!isInMap) {
                Debug.LogError(String.Format("inGameResourceFactoryMap has not {0}!", inGameResourceModel.Type));
                return null;
            }
            return _resourceFactory.createInGameResource(inGameResourceModel);
        }
	}
}
