using Assets.modules.Sounds;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.blob;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Компонент для запуска и остановки показа блоба
/// </summary>
public class BlobController : MonoBehaviour
{
    public System.Action<BlobController> DisplayOrderEventHandler;

    public Action<BlobController> BlobDestroyedEvent;

    public Action<Blob, BlobController> BlobDisplayEvent;

    protected Blob blobInstance;

    /// <summary>
    /// Фабрика блоба
    /// </summary>
    [SerializeField]
    protected BlobFactory blobFactory;

    /// <summary>
    /// Приоритет диалога, чем выше, тем приоритетнее
    /// </summary>
    [SerializeField]
    protected int priority;

    /// <summary>
    /// Камера для меню
    /// </summary>
    [SerializeField]
    protected Camera uiAccentCamera;

    /// <summary>
    /// Следует ли паузить игру
    /// </summary>
    [SerializeField]
    protected bool pauseIngame;

    /// <summary>
    /// Является ли окно модальным - закрытие диалога по Escape
    /// </summary>
    [SerializeField]
    protected bool isModal = true;

    public bool IsDisplaying
    {
        get;
        protected set;
    }

    /// <summary>
    /// Приоритет диалога, чем выше, тем приоритетнее
    /// </summary>
    public int Priority
    {
        get
        {
            return priority;
        }
    }

    /// <summary>
    /// Является ли окно модальным - закрытие диалога по Escape
    /// </summary>
    public bool IsModal
    {
        //суть такого интерфейса в том, что если окно модальное, то временные диалоги не будут им закрываться, хотя если окно 
        // паузит игру, то само должно быть закрываться только временным диалогам, чтобы ничего страшного в игре за время паузы
        //не произошло. Потому в таком случае оно тоже модальное
        get { return isModal || pauseIngame; }
    }

    protected static BaseInGameCycleController ingameCycleController
    {
        get
        {
            return SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
        }
    }

    protected static BlobManager blobManager
    {
        get
        {
            return SceneComponentProvider.GetComponent(typeof(BlobManager)) as BlobManager;
        }
    }

    /// <summary>
    /// Регистрирует себя при инициализации
    /// </summary>
    /// <returns> I enumerator.</returns>
    public IEnumerator Start()
    {
        // Waits one frame so the scene's cycle controller can register with the provider before it
        // is looked up.
        yield return null;
        Register(ingameCycleController);
    }

    public virtual void Register(AbstractInGameCycleController inGameCycleController)
    {

    }

    /// <summary>
    /// Forces window to display.
    /// </summary>
    public void ExternalDisplay()
    {
        if (this.DisplayOrderEventHandler != null)
        {
            this.DisplayOrderEventHandler(this);
        }
    }

    /// <summary>
    /// Relayers only the descendants of element, not element itself, and always uses the
    /// "inGameAccent" layer regardless of which camera is used.
    /// </summary>
    protected void ChangeLayer(Transform element)
    {
        foreach (Transform child in element)
        {
            child.gameObject.layer = LayerMask.NameToLayer("inGameAccent");

            if (child.childCount != 0)
            {
                ChangeLayer(child);
            }
        }
    }

    /// <summary>
    /// Запуск блоба и других необходимых действий
    /// </summary>
    public virtual void DisplayBlob()
    {
        // Before the local variable is stored at the end, the field still points to any previous
        // blob, so HideBlob during this call acts on the old one.
        Blob blobInstance = CreateBlob(null);
        blobInstance.FinishDisplayEvent += OnFinishDisplayEvent;
        blobInstance.DestroyedEvent += OnDestroyedEvent;

        if (uiAccentCamera != null)
        {
            uiAccentCamera.enabled = true;
            ChangeLayer(blobInstance.transform);
        }

        if (pauseIngame && ingameCycleController != null)
        {
            ingameCycleController.pause();  
        }

        blobInstance.Display();

        if (BlobDisplayEvent != null)
        {
            BlobDisplayEvent(blobInstance, this);
        }
        
        blobInstance.SendBlobDisplayEvent(this.GetType().ToString(), this.gameObject.name);

        this.blobInstance = blobInstance;
    }

    /// <summary>
    /// Запуск скрытия блоба
    /// </summary>
    public virtual void HideBlob()
    {
        if (blobInstance != null)
        {
            blobInstance.Hide();
        }
    }

    protected virtual Blob CreateBlob(object args)
    {
        return blobFactory.CreateBlob(args);
    }

    /// <summary>
    /// Обработчик события, что блоб закончил показ
    /// </summary>
    protected void OnFinishDisplayEvent(Blob blob)
    {
        blob.FinishDisplayEvent -= OnFinishDisplayEvent;

        blob.SendBlobHideEvent(this.GetType().ToString(), this.gameObject.name);

        // Resume can happen here and again in OnFinishedDisplaying when the blob is destroyed. A
        // paused controller therefore gets resume called twice per display.
        if (pauseIngame && ingameCycleController != null)
        {
            ingameCycleController.resume();
        }
    }

    protected virtual void OnDestroyedEvent(Blob blob)
    {
        blob.DestroyedEvent -= OnDestroyedEvent;
        OnFinishedDisplaying();
    }

    protected void OnFinishedDisplaying()
    {
        if (pauseIngame && ingameCycleController != null)
        {
            ingameCycleController.resume();
        }

        if (uiAccentCamera != null)
        {
            uiAccentCamera.enabled = false;
        }

        if (BlobDestroyedEvent != null)
        {
            BlobDestroyedEvent(this);
        }

        // Cleared last so subscribers of BlobDestroyedEvent still see the old instance.
        blobInstance = null;
    }
}
