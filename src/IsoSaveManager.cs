using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using GEM;
using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Gathers the saves of the iso field and applies them to the user data together, once a frame.
/// An object's save data is taken when the batch is applied, so several requests for one object
/// in a frame write it once. While SaveLocked is set nothing is applied; the batch waits until
/// the lock is lifted.
/// </summary>
public class IsoSaveManager : MonoBehaviour
{
    public static IsoSaveManager Instance { get; private set; }

    private readonly List<IsoFieldObject> pendingObjects = new List<IsoFieldObject>();
    private readonly List<UDModification> pendingModifications = new List<UDModification>();

    /// <summary>
    /// Whether the pending batch is also sent to the server when it is applied.
    /// </summary>
    private bool pendingSync;

    private bool saveLocked;

    public bool SaveLocked
    {
        get { return saveLocked; }
        set
        {
            saveLocked = value;
            if (!saveLocked)
            {
                ApplyPending();
            }
        }
    }

    private AbstractGEManager GEManager
    {
        get { return ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager; }
    }

    /// <summary>
    /// The player's gold, which purchases of the iso field are paid with.
    /// </summary>
    public int CurrentBalance
    {
        get
        {
            CommonGEModelManager modelManager = GEManager.getModelManager() as CommonGEModelManager;
            return modelManager.GoldResource.ResourceUserData.Value;
        }
    }

    /// <summary>
    /// Queues the object's save. With sync the batch is also sent to the server.
    /// </summary>
    public void RequestObjectSaving(IsoFieldObject obj, bool sync = false)
    {
        if (obj == null)
        {
            return;
        }
        if (!pendingObjects.Contains(obj))
        {
            pendingObjects.Add(obj);
        }
        pendingSync |= sync;
    }

    /// <summary>
    /// Applies the modifications at once, together with the pending batch, so that a value written
    /// reads back at once; while SaveLocked is set they wait with the batch.
    /// </summary>
    public void RequestAddModifications(List<UDModification> modifications)
    {
        if (modifications == null)
        {
            return;
        }
        pendingModifications.AddRange(modifications);
        pendingSync = true;
        if (!saveLocked)
        {
            ApplyPending();
        }
    }

    /// <summary>
    /// Sets a dialogue variable and queues the save of the dialogue state that holds it.
    /// </summary>
    public void RequestLuaVariableChange(string variableName, bool value)
    {
        DialogueLua.SetVariable(variableName, value);
        if (UserDataBinder.Instance != null)
        {
            RequestAddModifications(UserDataBinder.Instance.CreateSaveModifications());
        }
    }

    /// <summary>
    /// Pays price in gold and applies the product's modifications at once, together with the
    /// pending batch. False, with nothing applied, when the balance is too low.
    /// </summary>
    public bool RequestPurchase(ProductModel product, int price = 0)
    {
        if (product == null || price > CurrentBalance)
        {
            return false;
        }
        if (product.inGameCurrencyModifications != null)
        {
            pendingModifications.AddRange(product.inGameCurrencyModifications);
        }
        if (product.modifications != null)
        {
            pendingModifications.AddRange(product.modifications);
        }
        pendingSync = true;
        if (saveLocked)
        {
            DebugConsole.Log("Purchase of " + product.Name + " waits for the save lock", LogType.Warning);
            return true;
        }
        ApplyPending();
        return true;
    }

    private void Awake()
    {
        Instance = this;
    }

    private void LateUpdate()
    {
        if (!saveLocked)
        {
            ApplyPending();
        }
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused && !saveLocked)
        {
            ApplyPending();
        }
    }

    private void OnDestroy()
    {
        if (!saveLocked)
        {
            ApplyPending();
        }
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void ApplyPending()
    {
        if (pendingObjects.Count == 0 && pendingModifications.Count == 0)
        {
            return;
        }
        AbstractGEManager geManager = GEManager;
        if (geManager == null)
        {
            return;
        }

        List<UDModification> modifications = new List<UDModification>(pendingModifications);
        for (int i = 0; i < pendingObjects.Count; i++)
        {
            // A destroyed object compares equal to null and has nothing left to save.
            if (pendingObjects[i] != null)
            {
                modifications.AddRange(pendingObjects[i].CreateSaveModifications());
            }
        }
        bool sync = pendingSync;
        pendingObjects.Clear();
        pendingModifications.Clear();
        pendingSync = false;

        geManager.getUserDataManager().applayUDModifications(modifications, sync);
    }
}
