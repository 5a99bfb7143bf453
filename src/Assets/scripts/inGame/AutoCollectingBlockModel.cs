using System;
using UnityEngine;

using Assets.modules.utils.Json;
using Assets.Scripts.utils;
using Assets.Scripts.Utils.Exceptions;
using Assets.Scripts.Utils.SaveSystem;
using Assets.Scripts.Utils.Extensions;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.Scripts.Utils.Tools;

namespace Assets.scripts.inGame
{
    /// <summary>
    /// Model type used to find auto-collected blocks such as the basket's apples.
    /// </summary>
    [Serializable]
    public class AutoCollectingBlockModel : BlockModel
    {}
}
