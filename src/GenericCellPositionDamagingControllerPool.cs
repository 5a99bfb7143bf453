/*
 * Pools damaging controllers with a stack of free ones and a packed array of busy ones. Each
 * controller's BusyInd records its slot in the busy array. GetController pops a free controller or
 * creates one and appends it to the busy array. ReleaseController moves the last busy controller
 * into the freed slot and pushes the released one onto the free stack. Init must be called first,
 * and each controller should be released once per GetController so that its BusyInd is current.
 */
using Assets.scripts.inGame.blockChain;
using UnityEngine;

public class GenericCellPositionDamagingControllerPool<T> where T : CellPositionDamagingController, new()
{
    private int increaseAmount;
    private int currentCapacity;
    private int freeAmount;
    private int busyAmount;
    private T[] freeControllers;
    private T[] busyControllers;

    public void Init(int baseAmount, int increaseAmount)
    {
        currentCapacity = baseAmount;
        this.increaseAmount = increaseAmount;
        freeControllers = new T[currentCapacity];
        busyControllers = new T[currentCapacity];

        freeAmount = 0;
        busyAmount = 0;
    }

    public T GetController()
    {
        T dmgController;
        if(freeAmount == 0)
        {
            dmgController = new T();
        }
        else
        {
            freeAmount--;
            dmgController = freeControllers[freeAmount];
        }
        // Grows both arrays by increaseAmount when the busy array is full, keeping all existing
        // entries.
        if(busyAmount == currentCapacity)
        {
            Resize();
        }
        dmgController.BusyInd = busyAmount;
        busyControllers[busyAmount] = dmgController;
        busyAmount++;
        return dmgController;
    }

    public void ReleaseController(T dmgController)
    {
        try
        {
            if (freeAmount == currentCapacity)
            {
                Resize();
            }
            // For busy [A,B,C], releasing A (BusyInd 0) moves C into slot 0 and sets its BusyInd
            // to 0, leaving [C,B].
            busyAmount--;
            busyControllers[dmgController.BusyInd] = busyControllers[busyAmount];
            busyControllers[dmgController.BusyInd].BusyInd = dmgController.BusyInd;
            freeControllers[freeAmount] = dmgController;
            freeAmount++;
        }
        catch
        {
            Debug.Log("5454");
        }
    }

    private void Resize()
    {
        currentCapacity += increaseAmount;
        var newArr = new T[currentCapacity];
        for(int i = 0; i < freeAmount; i++)
        {
            newArr[i] = freeControllers[i];
        }
        freeControllers = newArr;
        newArr = new T[currentCapacity];
        for (int i = 0; i < busyAmount; i++)
        {
            newArr[i] = busyControllers[i];
        }
        busyControllers = newArr;
    }
}
