using System;
using UnityEngine;

using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.blob.BlobComponents;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;

/// <summary>
/// One-off tutorial that lifts a pre-level boost button above a backdrop, shows a hint, and puts
/// the button back when dismissed.
/// </summary>
public class AmuletTutorial : MonoBehaviour
{
    [Serializable]
    public class AmuletTutorialParams
    {
        public PreingameBoostController boost;
        public string level;
        public string localizationKey;

        UserDataBinder userDataBinder { get { return ComponentProvider.GetProviderComponent(typeof(UserDataBinder)) as UserDataBinder; } }

        public bool WasShown 
        {
            // Key is ResourceName + "_" + level, e.g. "X" on level "12" gives "X_12"; any
            // non-empty stored value counts as shown.
            get { return !string.IsNullOrEmpty(userDataBinder.GetString(boost.ResourceName + "_" + level, string.Empty)); }
        }

        public void SaveAsShown()
        {
            userDataBinder.SavePrefsModifications(boost.ResourceName + "_" + level, "1");
        }

        public void PrepareAmulet(bool withMod)
        {
            // Ищем модель амулета не или нет, если есть, то добавляем
            AbstractGEManager gem =
                (AbstractGEManager)ComponentProvider.
                GetProviderComponent(typeof(AbstractGEManager));

            GEM.CommonGEModelManager cgmm = (GEM.CommonGEModelManager)gem.getModelManager();
            QUAVATRAUserDataManger dataManager = (QUAVATRAUserDataManger)gem.getUserDataManager();

            // Получаем количество амулетов перед обучалкой
            ResourceModel rModel = cgmm.getModelByName(typeof(ResourceModel), boost.ResourceName) as ResourceModel;

            if (withMod)
            {
                // Grants the modifications and watches the value so the selection is cleared once
                // they arrive.
                var mods = rModel.ResourceUserData.CreateModificationsOnFirstHintBoost();

                rModel.ResourceUserData.ValueChangedEvent += RemoveSelection; // Когда получаем полные, то выключаем бтн
                dataManager.applayUDModifications(mods, true, false, false);
            }
                // Делаем изменения в модели до того, как получим доступ к ней в .Оn
            boost.ReInitialize();

            // Необходимо передернуть два раза BoostUsage, иначе не вызывается ивент бтн и не включается подсветка
            if (boost.BoostUsage)
                boost.BoostUsage = false;
            boost.BoostUsage = false;
        }

        void RemoveSelection(int formal)
        {
            // Ищем модель амулета не или нет, если есть, то добавляем
            AbstractGEManager gem =
                (AbstractGEManager)ComponentProvider.
                GetProviderComponent(typeof(AbstractGEManager));

            GEM.CommonGEModelManager cgmm = (GEM.CommonGEModelManager)gem.getModelManager();

            ResourceModel rModel = cgmm.getModelByName(typeof(ResourceModel), boost.ResourceName) as ResourceModel;

            // Unsubscribes itself, so only the first value change clears the selection.
            rModel.ResourceUserData.ValueChangedEvent -= RemoveSelection;


            boost.StartRemoveSelectionCoroutine();
        } 
    }

    public UITweener tweener;
    public Transform buttonBackgroud;
    public UILocalize hintLocalize;

    public ArrowHintPointer arrowPointer;

    AmuletTutorialParams tutorialParams;
    Transform oldParent;

    UIButton button;

    /// <summary>
    /// Returns the first entry for this level not yet shown, or -1 when there is none.
    /// </summary>
    public static int GetAllowedTutorialIndex(string currentLvl, AmuletTutorialParams[] tutorialParams)
    {
        for (int i = 0; i < tutorialParams.Length; i++)
        {
            if (currentLvl == tutorialParams[i].level && !tutorialParams[i].WasShown) // Проверка, что обучение подходит данному уровню и еще не было показано
                return i;
        }
        return -1;
    }


     
    /// <summary>
    /// Defers setup through CoroutineRunner rather than running it at once.
    /// </summary>
    public void Init(AmuletTutorialParams p, bool addBoosts = true)
    {
        CoroutineRunner.Instance.WaitFewFramesAndDo(() =>
        {
            InitInternal(p, addBoosts);
        } , 1);
    }

    public void InitWithArrow(AmuletTutorialParams p, bool addBoosts = true)
    {
        

        CoroutineRunner.Instance.WaitFewFramesAndDo(() =>
        {
            InitInternal(p, addBoosts);

            arrowPointer.gameObject.SetActive(true);
            // Aims at the boost's world position after InitInternal has reparented it.
            arrowPointer.AmuletPointing(p.boost.gameObject.transform.position);
        }, 1);
    }
    

    void InitInternal(AmuletTutorialParams p, bool addBoosts = true)
    {
        tutorialParams = p;

        if (tutorialParams.boost == null)
            return;

        // Change parent
        oldParent = tutorialParams.boost.transform.parent;
        // The original parent is kept so OnDisappearTweenCompleted can restore it.
        tutorialParams.boost.transform.parent = buttonBackgroud;

        // Необходимо обновить якоря компонентов, иначе он на гуи не проявляется
        UIRect[] child = tutorialParams.boost.GetComponentsInChildren<UIRect>();
        for (int i = 0; i < child.Length; i++)
        {
            child[i].ParentHasChanged();
        }

        // Вешаем на бтн событие, которое возвращает окно заклинаний в обратный родитель
        button = tutorialParams.boost.GetComponent<UIButton>();
        if (button != null)
        {
            // Pressing the highlighted boost itself dismisses the tutorial through OnClick.
            EventDelegate.Add(button.onClick, OnClick);
        }

        hintLocalize.key = tutorialParams.localizationKey;
        hintLocalize.value = Localization.Get(tutorialParams.localizationKey);

        tutorialParams.PrepareAmulet(addBoosts);
        // Marked as shown on display, so dismissing early still prevents a repeat.
        tutorialParams.SaveAsShown();
    }

// Methods attached to button
    public void OnClick()
    {
        // Removed first so later presses of the boost no longer replay the dismissal.
        if (button != null)
            EventDelegate.Remove(button.onClick, OnClick);

        arrowPointer.gameObject.SetActive(false);

        // Уезжаем шаблон
        tweener.AddOnFinished(OnDisappearTweenCompleted);
        tweener.PlayReverse();
    }

    /// <summary>
    /// Same dismissal as OnClick, for a cancel action.
    /// </summary>
    public void OnCancel()
    {
        if (button != null)
            EventDelegate.Remove(button.onClick, OnClick);

        arrowPointer.gameObject.SetActive(false);

        // Уезжает твинер
        tweener.AddOnFinished(OnDisappearTweenCompleted);
        tweener.PlayReverse();
    }

    // Когда твинер уезжает, возвращаем окно к родителю и удаляем подсказку
    public void OnDisappearTweenCompleted()
    {
        tutorialParams.boost.transform.parent = oldParent;

        // Необходимо обновить якоря компонентов, иначе он на гуи не проявляется в выходном окошке
        UIRect[] child = tutorialParams.boost.GetComponentsInChildren<UIRect>();
        for (int i = 0; i < child.Length; i++)
        {
            child[i].ParentHasChanged();
        }

        // Destroys only the tutorial object; the boost is back under its parent.
        Destroy(gameObject);
    }
}
