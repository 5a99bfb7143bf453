/*
 * Marker attribute with no members, used only to tag fields by its type.
 */
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.UnityGUI;
using PixelCrushers.DialogueSystem.SequencerCommands;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PixelCrushers.DialogueSystem
{
    public class QuestStateAttribute : PropertyAttribute { }

}
