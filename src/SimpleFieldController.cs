/*
 * Keeps a lazily found scene instance, searched for again when the cached one is null or
 * destroyed, and builds its lobby curve after the base field starts.
 */
using Assets.Scripts.Lobby;
using UnityEngine;

public class SimpleFieldController : BaseIsoFieldController
{
    [SerializeField] private LobbyCurves.LobbyCurveKP curveKP;
    private static SimpleFieldController instance;

    public static SimpleFieldController Instance
    {
        get
        {
            if (!(bool)instance)
            {
                instance = FindObjectOfType<SimpleFieldController>();
            }

            return instance;
        }
    }

    protected override void Start()
    {
        base.Start();

        curveKP.BuildCurve();
    }
}
