/*
 * Maps a deep link's path to the action class that handles it and builds a new instance for each
 * link. One path, the gift path, is registered.
 */
using System;
using System.Collections.Generic;

namespace DeepLinks
{
    public class DeepLinkActionFactory
    {
        private readonly Dictionary<string, Type> actionTypes;

        public DeepLinkActionFactory()
        {
            actionTypes = new Dictionary<string, Type>
            {
                { GiftDeepLinkAction.PATH, typeof(GiftDeepLinkAction) },
            };
        }

        /// <summary>
        /// Unknown paths return null, and the lookup is case-sensitive. Activator needs the
        /// registered type to have a public constructor that takes a DeepLinkModel.
        /// </summary>
        public AbstractDeepLinkAction CreateAction(DeepLinkModel deepLinkModel)
        {
            Type actionType = null;
            if (!actionTypes.TryGetValue(deepLinkModel.path, out actionType))
            {
                return null;
            }

            return Activator.CreateInstance(actionType, deepLinkModel) as AbstractDeepLinkAction;
        }
    }
}
