/*
 * Maps editor elements to the brushes that paint them, using lookup tables built once from the
 * serialized pairs. A pair can feed several tables at once: by view string, by type string, by the
 * model of its model provider, and by that model's runtime class. Each key keeps a list of brushes
 * in serialized order, so more than one brush can share a key. GetBrush tries the tables in a
 * fixed order and returns the first brush of the first hit. The GetBrushes overloads return whole
 * lists.
 */
using Assets.Scripts.Utils.MVVMUtils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class BrushSelector : MonoBehaviour
    {
        [SerializeField]
        private BrushPair[] brushes;

        /// <summary>
        /// These tables are filled only in Awake, so calling the lookups before then throws on the
        /// null dictionaries.
        /// </summary>
        Dictionary<string, List<Brush>> brushByView;
        Dictionary<string, List<Brush>> brushByType;
        Dictionary<BaseModel, List<Brush>> brushByModel;
        Dictionary<Type, List<Brush>> brushByClass;

        /// <summary>
        /// One inspector entry. Empty strings or a null provider leave the brush out of the
        /// matching table.
        /// </summary>
        [Serializable]
        public class BrushPair
        {
            public string elementView = null;
            public string elementType = null;
            public Brush brush = null;
            public MonoBehavioursModelProvider MBMP;
        }

        #region mono

        private void Awake()
        {
            brushByView = new Dictionary<string, List<Brush>>();
            brushByType = new Dictionary<string, List<Brush>>();
            brushByModel = new Dictionary<BaseModel, List<Brush>>();
            brushByClass = new Dictionary<Type, List<Brush>>();

            foreach (var brushPair in brushes)
            {
                if (!string.IsNullOrEmpty(brushPair.elementView))
                {
                    if (!brushByView.ContainsKey(brushPair.elementView))
                        brushByView[brushPair.elementView] = new List<Brush>();
                    brushByView[brushPair.elementView].Add(brushPair.brush);
                }
                if (!string.IsNullOrEmpty(brushPair.elementType))
                {
                    if (!brushByType.ContainsKey(brushPair.elementType))
                        brushByType[brushPair.elementType] = new List<Brush>();
                    brushByType[brushPair.elementType].Add(brushPair.brush);
                }
                if (brushPair.MBMP != null)
                {
                    // The model object itself is the key, so lookups by model need the same model
                    // the provider holds.
                    var model = brushPair.MBMP._baseModel;
                    if (!brushByModel.ContainsKey(model))
                        brushByModel[model] = new List<Brush>();
                    brushByModel[model].Add(brushPair.brush);                    
                }
                if (brushPair.MBMP != null)
                {
                    var type = brushPair.MBMP._baseModel.GetType();
                    if (!brushByClass.ContainsKey(type))
                        brushByClass[type] = new List<Brush>();
                    brushByClass[type].Add(brushPair.brush);
                }
            }
        }

        #endregion

        /// <summary>
        /// The order of precedence is an exact view match, an exact type match, then the model key.
        /// After that it scans the model table for a model whose Type, then View, equals the
        /// argument. For example, with elementView "a" registered and elementType "b" also
        /// registered, "a" wins. It returns null when nothing matches.
        /// </summary>
        public Brush GetBrush(string elementType, string elementView, BaseModel baseModel = null)
        {
            List<Brush> brushList = null;
            if (!string.IsNullOrEmpty(elementView) && brushByView.TryGetValue(elementView, out brushList))
                return brushList[0];
            if (!string.IsNullOrEmpty(elementType) && brushByType.TryGetValue(elementType, out brushList))
                return brushList[0];
            if (baseModel != null && brushByModel.TryGetValue(baseModel, out brushList))
                return brushList[0];
            if (!string.IsNullOrEmpty(elementType))
            {
                foreach (var item in brushByModel)
                {
                    if ((item.Key as GridObjectModel).Type == elementType)
                        return item.Value[0];
                }
            }
            if (!string.IsNullOrEmpty(elementView))
            {
                foreach (var item in brushByModel)
                {
                    if ((item.Key as GridObjectModel).View == elementView)
                        return item.Value[0];
                }
            }            
            return null;
        }

        /// <summary>
        /// Uses only the first three lookups of GetBrush, without the scan of model fields. It
        /// returns the stored list itself, so changes made by the caller alter the table.
        /// </summary>
        public List<Brush> GetBrushes(string elementType, string elementView, BaseModel baseModel = null)
        {
            List<Brush> brushList = null;
            if (!string.IsNullOrEmpty(elementView) && brushByView.TryGetValue(elementView, out brushList))
                return brushList;
            if (!string.IsNullOrEmpty(elementType) && brushByType.TryGetValue(elementType, out brushList))
                return brushList;
            if (baseModel != null && brushByModel.TryGetValue(baseModel, out brushList))
                return brushList;
            return null;
        }

        /// <summary>
        /// Matches the exact runtime class only; a subclass or base class of a registered model's
        /// class finds nothing.
        /// </summary>
        public List<Brush> GetBrushes(Type t)
        {
            List<Brush> brushList = null;
            if (t != null && brushByClass.TryGetValue(t, out brushList))
                return brushList;
            return null;
        }
    }
}
