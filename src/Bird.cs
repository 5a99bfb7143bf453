/*
 * Flies a bird object in an endless chain of LeanTween moves along four-point paths whose two
 * middle points bend each leg. Each leg runs from the current position to a point from
 * RandomPosition and lasts durationRate times the distance. On completion it starts the next leg
 * through Fly, so the flight never stops by itself. The shared bezierTurn counter, raised once per
 * leg, rotates the target quadrant and alternates which axis each control point is offset along.
 * Only the first leg uses startCurve as easing.
 */
using UnityEngine;
using Assets.Scripts.Lobby;

public class Bird : MonoBehaviour
{
    [SerializeField]
    [Header("Объект Птички")]
    private GameObject birdGameObject;

    [SerializeField]
    [Header("Вспомогательные константы")]
    private float durationRate = 0.5f;
    [SerializeField]
    private float positionEpsilon = 3;

    private Transform birdTransform;

    [SerializeField]
    [Header("Коэффициенты для кривой безье")]
    private float bezierCpk1Coord = 0.7f;
    [SerializeField]
    private float bezierCpk2Coord = 0.7f;

    [Header("Кривые")]
    [SerializeField]
    private AnimationCurve startCurve, endCurve;

    private IsoFieldController isoField;

    /// <summary>
    /// Legs started so far. Modulo 4 picks the quadrant in RandomPosition, and modulo 2 picks the
    /// control-point layout in BezierVectors.
    /// </summary>
    private int bezierTurn = 0;

    private void Start()
    {
        birdTransform = birdGameObject.transform;
        isoField = IsoFieldController.Instance;

        // This loop spins until some tile has nothing placed on it; it is skipped when every tile
        // is occupied, and the chosen tile is not used afterwards.
        TileLight tile = null;

        while (HasFreeTile() && (tile == null || tile.AnythingPlaced)) {
            int tileIndexX = Random.Range(0, isoField.sizeW);
            int tileIndexY = Random.Range(0, isoField.sizeH);

            tile = isoField.TilesLight[tileIndexX, tileIndexY];
        }

        FlyWithCurve(startCurve);
    }

    private bool HasFreeTile()
    {
        for (int x = 0; x < isoField.sizeW; x++)
            for (int y = 0; y < isoField.sizeH; y++) {
                TileLight t = isoField.TilesLight[x, y];
                if (t != null && !t.AnythingPlaced) return true;
            }
        return false;
    }

    private void FlyWithCurve(AnimationCurve animCurve = null)
    {
        Move(birdTransform.position, RandomPosition(), animCurve);
    }

    private void Fly()
    {
        Move(birdTransform.position, RandomPosition(), null);
    }

    private Vector3 RandomPosition()
    {
        int floorX = -24;
        int floorY = 3;

        int ceilingX = 25;
        int ceilingY = 41;

        Vector3 currentPosition = birdTransform.position;
        Vector3 nextPosition = Vector3.zero;

        // Turns go up-right, down-right, down-left, then up-left. Example: from (0,10) with
        // epsilon 3 in case 0, x falls between 3 and 28 and y between 13 and 44. Z is always 0.
        switch (bezierTurn % 4) {
            case 0:
                nextPosition = new Vector3(Random.Range(currentPosition.x + positionEpsilon, ceilingX + positionEpsilon),
                    Random.Range(currentPosition.y + positionEpsilon, ceilingY + positionEpsilon));
                break;
            case 1:
                nextPosition = new Vector3(Random.Range(currentPosition.x + positionEpsilon, ceilingX + positionEpsilon),
                    Random.Range(floorY - positionEpsilon, currentPosition.y - positionEpsilon));
                break;
            case 2:
                nextPosition = new Vector3(Random.Range(floorX - positionEpsilon, currentPosition.x - positionEpsilon),
                    Random.Range(floorY - positionEpsilon, currentPosition.y - positionEpsilon));
                break;
            case 3:
                nextPosition = new Vector3(Random.Range(floorX - positionEpsilon, currentPosition.x - positionEpsilon),
                    Random.Range(currentPosition.y + positionEpsilon, ceilingY + positionEpsilon));
                break;           
        }

        return nextPosition;
    }

    private void Move(Vector3 src, Vector3 dst, AnimationCurve animCurve = null) {
        float distance = Vector3.Distance(src, dst);

        Vector3 newCp2;
        Vector3 newCp1;

        BezierVectors(src, dst, out newCp1, out newCp2);

        // RandomPosition and BezierVectors both read the same value for this leg; the increment
        // prepares the next one.
        bezierTurn++;

        LTDescr tween = LeanTween.move(birdGameObject, new Vector3[]{ src, newCp2, newCp1, dst }, durationRate * distance).setOrientToPath2d(true);
        if (animCurve != null) tween.setEase(animCurve);
        // Fly passes no curve, so every leg after the first uses LeanTween's default easing.
        tween.onComplete += Fly;
    }

    private void BezierVectors(Vector3 src, Vector3 dst, 
        out Vector3 cp1, out Vector3 cp2) {

        Vector3 cp1k, cp2k;

        // On even turns cp1 is offset from src only along y, and cp2 from dst only along x; odd
        // turns swap the axes. Example: src (0,0), dst (10,10), both coefficients 0.7, even turn:
        // cp1 = (0,7) and cp2 = (3,10).
        if (bezierTurn % 2 == 0) {
            cp1k = new Vector3(0, bezierCpk1Coord, 1);
            cp2k = new Vector3(bezierCpk2Coord, 0, 1);
        } else {
            cp1k = new Vector3(bezierCpk1Coord, 0, 1);
            cp2k = new Vector3(0, bezierCpk2Coord, 1);
        }

        Vector3 delta1 = dst - src;
        cp1 = src + new Vector3(delta1.x * cp1k.x, delta1.y * cp1k.y, src.z);
        Vector3 delta2 = -delta1;
        cp2 = dst + new Vector3(delta2.x * cp2k.x, delta2.y * cp2k.y, src.z);
    }

}
