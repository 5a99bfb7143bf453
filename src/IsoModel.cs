/*
 * Model for isometric scene objects, loaded under the isoObject model name, with its type string
 * mapped from the type field. The two static maps translate between that string and the concrete
 * object class in both directions.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Lobby;
using UnityEngine;

[GEModel("isoObject")]
[Serializable]
public class IsoModel : GEModel
{
    [ModelField("type")]
    public string type;

    public IsoModel(int id, string name)
        : base(id, name)
    { }

    public static string ISO_ALIVE = "iso_alive";
    public static string ISO_STATIC = "iso_static";
    /// <summary>
    /// ISO_TRANSPARENT has no entry in either map, so looking it up in TypesByName finds no type.
    /// </summary>
    public static string ISO_TRANSPARENT = "iso_transparent";
    public static string COMPOSITE_ISO_STATIC = "composite_iso_static";
    public static string BACKGROUND_OBJECT = "background_object";
    public static string ANIM_SAVEABLE_ISO_ALIVE = "anim_saveable_iso_alive";

    public static Dictionary<string, Type> TypesByName = new Dictionary<string, Type>()
    {
        {ISO_ALIVE, typeof(IsoAlive)},
        {ISO_STATIC, typeof(IsoStaticObject)},
        {COMPOSITE_ISO_STATIC, typeof(CompositeIsoStaticObject)},
        {BACKGROUND_OBJECT, typeof(BackgroundObject)},
        {ANIM_SAVEABLE_ISO_ALIVE, typeof(AnimSaveableIsoAlive)}
    };
    public static Dictionary<Type, string> NamesByType = new Dictionary<Type, string>()
    {
        {typeof(IsoAlive), ISO_ALIVE},
        {typeof(IsoStaticObject), ISO_STATIC},
        {typeof(CompositeIsoStaticObject), COMPOSITE_ISO_STATIC},
        {typeof(BackgroundObject), BACKGROUND_OBJECT},
        {typeof(AnimSaveableIsoAlive), ANIM_SAVEABLE_ISO_ALIVE}
    };
}
