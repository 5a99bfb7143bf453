/*
 * Lets the editor find a level or an adaptivity model by id or title text and pick one from a
 * popup list. Awake fetches the model manager and builds four lookup caches. The input callbacks
 * query those caches and fill the popup with display strings, keeping the models as item data.
 * Selecting an item makes that model current and raises CurrentModelChanged. Each of the two
 * inspector flags switches one kind of model out of the search.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.Utils.MVVMUtils;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class LevelSearchWidget : MonoBehaviour
    {
        public event Action<LevelSearchWidget> CurrentModelChanged;

        public LvlModel CurrentLevel { get; private set; }
        public InGameSelectorModel CurrentAdaptivity { get; private set; }

        private QUAVATRAModelManager modelManager;
        /// <summary>
        /// Level caches: one model per id, and a list per exact title, since several levels may
        /// share a title.
        /// </summary>
        private Dictionary<int, LvlModel> lvlIdCache;
        private Dictionary<string, List<LvlModel>> lvlTitleCache;
        private Dictionary<int, InGameSelectorModel> adaptivityIdCache;
        private Dictionary<string, List<InGameSelectorModel>> adaptivityTitleCache;

        [SerializeField]
        public UIPopupList modelsPopupList;

        [SerializeField]
        private bool isAdaptSearchEnabled;

        [SerializeField]
        private bool isLevelSearchEnabled;

        private void Awake()
        {
            modelManager = (QUAVATRAModelManager)ComponentProvider.GetProviderComponent(typeof(QUAVATRAModelManager));
            UpdateLvlCache();            
        }

        /// <summary>
        /// Rebuilds all four caches from the model manager and can be called again to refresh them.
        /// Levels are cached only when the editor's API settings do not use local storage.
        /// Adaptivity models are always cached except those with no Level, which have no title to
        /// index. Dictionary.Add throws if two models share an id.
        /// </summary>
        public void UpdateLvlCache()
        {
            lvlIdCache = new Dictionary<int, LvlModel>();
            lvlTitleCache = new Dictionary<string, List<LvlModel>>();

            if (!(SceneComponentProvider.GetComponent(typeof(EditorGEManager)) as EditorGEManager).apiSettings.IsLocalStorage())
            {
                List<GEModel> models = modelManager.getModels(typeof(LvlModel));
                foreach (GEModel gem in models)
                {
                    LvlModel model = gem as LvlModel;
                    lvlIdCache.Add(model.Id, model);
                    List<LvlModel> modelsWithSameTitle;
                    if (!lvlTitleCache.TryGetValue(model.Title, out modelsWithSameTitle))
                    {
                        modelsWithSameTitle = new List<LvlModel>();
                        lvlTitleCache.Add(model.Title, modelsWithSameTitle);
                    }
                    modelsWithSameTitle.Add(model);
                }
            }

            adaptivityIdCache = new Dictionary<int, InGameSelectorModel>();
            adaptivityTitleCache = new Dictionary<string, List<InGameSelectorModel>>();
            List<GEModel> adaptModels = modelManager.getModels(typeof(InGameSelectorModel));
            foreach (GEModel gem in adaptModels)
            {
                InGameSelectorModel model = gem as InGameSelectorModel;
                if (model.Level == null)
                {                    
                    continue;
                }
                adaptivityIdCache.Add(model.Id, model);
                List<InGameSelectorModel> modelsWithSameTitle;
                if (!adaptivityTitleCache.TryGetValue(model.Level.Title, out modelsWithSameTitle))
                {
                    modelsWithSameTitle = new List<InGameSelectorModel>();
                    adaptivityTitleCache.Add(model.Level.Title, modelsWithSameTitle);
                }
                modelsWithSameTitle.Add(model);
            }
        }

        /// <summary>
        /// Empty or non-numeric text clears the popup. A numeric id yields at most two items, a
        /// level and an adaptivity model with that id, each only when its search flag is on.
        /// </summary>
        public void OnLvlIdFieldChanged()
        {
            List<GEModel> models = new List<GEModel>();
            if (string.IsNullOrEmpty(UIInput.current.value))
            {
                UpdateLvlPopupList(models, modelsPopupList);
                return;
            }
            int id;
            if (!int.TryParse(UIInput.current.value, out id))
            {
                UpdateLvlPopupList(models, modelsPopupList);
                return;
            }

            LvlModel lvl;
            if (isLevelSearchEnabled && lvlIdCache.TryGetValue(id, out lvl))
            {
                models.Add(lvl);
            }

            InGameSelectorModel adaptiv;
            if (isAdaptSearchEnabled && adaptivityIdCache.TryGetValue(id, out adaptiv))
            {
                models.Add(adaptiv);
            }
            UpdateLvlPopupList(models, modelsPopupList);
        }

        /// <summary>
        /// Level results are exact title matches first, then any other level whose display string
        /// contains the text, compared case-sensitively. Because that string includes the prefix
        /// and the id, typing "id:12" also matches ids such as 120 or 1255, and "LEVEL" matches
        /// every level. Adaptivity models match only by exact level title. At most the first 100
        /// results are shown.
        /// </summary>
        public void OnLvlTitleFieldChanged()
        {
            List<GEModel> models = new List<GEModel>();
            if (string.IsNullOrEmpty(UIInput.current.value))
            {
                UpdateLvlPopupList(models, modelsPopupList);
                return;
            }

            string title = UIInput.current.value;

            if (isLevelSearchEnabled)
            {
                if (lvlTitleCache.ContainsKey(title))
                {
                    models.AddRange(lvlTitleCache[title].Cast<GEModel>());
                }

                foreach (LvlModel lvlModel in lvlIdCache.Values)
                {
                    // Skips levels already added by the exact title match, so none is listed
                    // twice.
                    if (models.Contains(lvlModel)) continue;
                    if (GetLevelString(lvlModel).Contains(title))
                    {
                        models.Add(lvlModel);
                    }
                }
            }
            if (isAdaptSearchEnabled && adaptivityTitleCache.ContainsKey(title))
            {
                models.AddRange(adaptivityTitleCache[title].Cast<GEModel>());
            }
            UpdateLvlPopupList(models.GetRange(0, Mathf.Min(models.Count, 100)), modelsPopupList);
        }

        /// <summary>
        /// items and itemData are built in the same order, so the selected entry's data is the
        /// model behind its text. Anything that is not a LvlModel is cast to InGameSelectorModel.
        /// </summary>
        private void UpdateLvlPopupList(List<GEModel> lvls, UIPopupList lvlPopupList)
        {

            lvlPopupList.items = lvls.Select(lvl =>
             {
                 if (lvl is LvlModel)
                 {
                     return GetLevelString((LvlModel)lvl);
                 }
                 else
                 {
                     return GetAdaptString((InGameSelectorModel)lvl);
                 }
             }).ToList<string>();

            lvlPopupList.itemData = lvls.Cast<System.Object>().ToList<System.Object>();
        }

        private string GetLevelString(LvlModel lvl)
        {
            int id = lvl.Id;
            string title = lvl.Title;
            // Produces, for example, "LEVEL: title:Forest id:12 episode:NULL" when the level has
            // no episode; the title search matches against this same text.
            string episode = lvl.Episode != null ? lvl.Episode.Name : "NULL";
            return string.Format("LEVEL: title:{0} id:{1} episode:{2}", title, id, episode);
        }

        private string GetAdaptString(InGameSelectorModel adapt)
        {
            int id = adapt.Id;
            InGameSelectorModel.ConditionType conditionType = adapt.Condition;
            LvlModel lvl = adapt.Level;
            string title = lvl != null ? lvl.Title : "NULL";
            string episode = lvl != null && lvl.Episode != null ? lvl.Episode.Name : "NULL";
            return string.Format("ADAPTIVITY: title:{0} id:{1} condition:{2} episode:{3}", title, id, conditionType, episode);
        }

        /// <summary>
        /// Only one of CurrentLevel and CurrentAdaptivity is set at a time, and the other is
        /// cleared. Null data changes nothing and raises no event.
        /// </summary>
        public void OnModelsPopupListItemSelected()
        {
            System.Object obj = UIPopupList.current.data;
            if (obj != null)
            {
                if (obj is LvlModel)
                {
                    CurrentLevel = (LvlModel)obj;
                    CurrentAdaptivity = null;
                }
                else if (obj is InGameSelectorModel)
                {
                    CurrentLevel = null;
                    CurrentAdaptivity = (InGameSelectorModel)obj;
                }

                if (CurrentModelChanged != null)
                {
                    CurrentModelChanged(this);
                }
            }
        }

    }
}
