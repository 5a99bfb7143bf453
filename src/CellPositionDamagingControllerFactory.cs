/*
 * Hands out damaging controllers from three pools (plain, bonus and composite), fills each with
 * the damage parameters fetched from SceneComponentProvider, and takes them back into the pool
 * that matches their runtime type. Init must run before any Create call: it sets the controllers'
 * static grid and factory state, subscribes to sector changes so the target list is rebuilt,
 * builds the pools and resolves both parameter objects. Plain and bonus controllers are announced
 * through the creation event when handed out; composites are not. Deinit undoes the sector
 * subscription.
 */
using System;
using System.Collections.Generic;
using Tweeners;
using Assets.scripts.inGame.blockChain;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class CellPositionDamagingControllerFactory : MonoBehaviour
{
    /// <summary>
    /// The main and composite pools start with 30 entries and the bonus pool with half of that (30
    /// / 2 = 15); INCREASE_AMOUNT is passed to every pool as its second Init argument.
    /// </summary>
    private const int BASE_CAPACITY = 30;
    private const int INCREASE_AMOUNT = 10;

    private CellPositionDamagingControllerParams damageParams;
    private BonusCellPositionDamagingControllerParams bonusDamageParams;
    private GenericCellPositionDamagingControllerPool<CellPositionDamagingController> mainPool;
    private GenericCellPositionDamagingControllerPool<BonusCellPositionDamagingController> bonusPool;
    private GenericCellPositionDamagingControllerPool<CompositeCellPositionDamagingController> compositePool;

    public event Action<CellPositionDamagingController> createCellPositionDamagingControllerEventHandler;

    /// <summary>
    /// Resolved through the provider on every read instead of being kept from Init, so Deinit
    /// unsubscribes only if this lookup still returns a grid at that time.
    /// </summary>
    private InGameGrid Grid
    {
        get
        {
            return (SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid);
        }
    }

    /// <summary>
    /// Registering under its own type in Awake lets other scene components find this factory
    /// through SceneComponentProvider.
    /// </summary>
    private void Awake()
    {
        SceneComponentProvider.RegisterComponent(typeof(CellPositionDamagingControllerFactory), this);
    }

  /// <summary>
  /// If the grid already has a current sector, the target list is built now; otherwise it is first
  /// built when GridSectorChanged fires. The parameter objects are looked up last, so they must
  /// already be registered; if the provider returns nothing, the "as" casts leave the fields null
  /// and the controllers are initialised with null parameters.
  /// </summary>
  public void Init(InGameGrid grid, bool singleDamage)
  {
    CellPositionDamagingController.InitStatic(grid, this, singleDamage);

    grid.GridSectorChanged += OnGridSectorChanged;
    if (grid.currentSector != null)
    {
      CellPositionDamagingController.InitTargetList();
    }

    mainPool = new GenericCellPositionDamagingControllerPool<CellPositionDamagingController>();
    bonusPool = new GenericCellPositionDamagingControllerPool<BonusCellPositionDamagingController>();
    compositePool = new GenericCellPositionDamagingControllerPool<CompositeCellPositionDamagingController>();

    mainPool.Init(BASE_CAPACITY, INCREASE_AMOUNT);
    bonusPool.Init(BASE_CAPACITY / 2, INCREASE_AMOUNT);
    compositePool.Init(BASE_CAPACITY, INCREASE_AMOUNT);

    damageParams = SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerParams)) as CellPositionDamagingControllerParams;
    bonusDamageParams = SceneComponentProvider.GetComponent(typeof(BonusCellPositionDamagingControllerParams)) as BonusCellPositionDamagingControllerParams;
  }

  public void Deinit()
  {
    if (Grid != null)
    {
      Grid.GridSectorChanged -= OnGridSectorChanged;
    }
  }

  public void OnGridSectorChanged()
  {
    CellPositionDamagingController.InitTargetList();
  }

  /// <summary>
  /// The returned controller belongs to the main pool and goes back there through
  /// ReleaseController.
  /// </summary>
  public CellPositionDamagingController CreateCellPositionDamagingController(DamageType damageType, int bonusScore = 0)
  {
    var controller = mainPool.GetController();
    controller.Init(damageType, damageParams, bonusScore);
    if (createCellPositionDamagingControllerEventHandler != null)
    {
      createCellPositionDamagingControllerEventHandler(controller);
    }
    return controller;
  }

  /// <summary>
  /// The controller is typed as the base class, but ReleaseController detects its runtime type and
  /// returns it to the bonus pool.
  /// </summary>
  public CellPositionDamagingController CreateBonusCellPositionDamagingController(ShuffleFigureController figure, DamageType damageType, int bonusScore = 0)
  {
    var controller = bonusPool.GetController();
    controller.Init(figure, damageType, bonusDamageParams, bonusScore);
    if (createCellPositionDamagingControllerEventHandler != null)
    {
      createCellPositionDamagingControllerEventHandler(controller);
    }
    return controller;
  }

  /// <summary>
  /// Same as the figure overload, except the bonus controller is anchored to one cell position
  /// instead of a figure.
  /// </summary>
  public CellPositionDamagingController CreateBonusCellPositionDamagingController(CellPosition placeCell, DamageType damageType, int bonusScore = 0)
  {
    var controller = bonusPool.GetController();
    controller.Init(placeCell, damageType, bonusDamageParams, bonusScore);
    if (createCellPositionDamagingControllerEventHandler != null)
    {
      createCellPositionDamagingControllerEventHandler(controller);
    }
    return controller;
  }

  /// <summary>
  /// The composite is first given the base setup (Match3 damage, null parameters, zero bonus score)
  /// and then the child controllers; no creation event is raised for it.
  /// </summary>
  public CellPositionDamagingController CreateCompositeCellPositionDamagingController(List<CellPositionDamagingController> controllers)
  {
    var compositeController = compositePool.GetController();
    compositeController.Init(DamageType.Match3, null, 0);
    compositeController.Init(controllers);
    return compositeController;
  }

  /// <summary>
  /// The type checks run from the most specific pool to the least, and any controller that is
  /// neither bonus nor composite is returned to the main pool.
  /// </summary>
  public void ReleaseController(CellPositionDamagingController controller)
  {
    if (controller is BonusCellPositionDamagingController)
    {
      bonusPool.ReleaseController(controller as BonusCellPositionDamagingController);
    }
    else if (controller is CompositeCellPositionDamagingController)
    {
      compositePool.ReleaseController(controller as CompositeCellPositionDamagingController);
    }
    else
    {
      mainPool.ReleaseController(controller);
    }
  }
}
