/*
 * Declares a serializable block model that adds nothing to BlockModel.
 */
using System;
using UnityEngine;

using Assets.modules.utils.Json;
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.scripts.inGame
{
    [Serializable]
    public class AutoCollectingBlockModel : BlockModel
    {}
}
