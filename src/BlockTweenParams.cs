/*
 * Scene singleton holding inspector-tuned values for the bounce a block plays after it falls: a
 * first squash when it reaches its spot, a rise from the low point, and a return to rest. Each
 * stage has durations, scale and position offsets, and curves. Awake registers the component
 * through Instance, and other code reads the values from there.
 */
using UnityEngine;

public class BlockTweenParams : MonoBehaviour
{
    [Header("OnFell, Параметры боунса")]
    [Header("Первый этап, когда элемент уже нашел свою точку")]
    [Header("Время первого скейла")]
    public float OnFellTimeFirstFall;
    [Header("Координата отклонения скейла при остановке по X")]
    public float OnFellDeltaFirstFallScaleX;
    [Header("Координата отклонения скейла при остановке по Y")]
    public float OnFellDeltaFirstFallScaleY;

    [Header("Координата отклонения позиции во время первого скейла")]
    public float OnFellDeltaFirstFallPosition;
    [Header("Координата отклонения позиции во время первого скейла")]
    public AnimationCurve OnFellDeltaFirstFallPositionCurve;

    [Header("Время боунса вверх (при направлении вниз)")]
    [Header("Второй этап, когда элемент летит из нижней точки вверх")]
    public float OnFellTimeUp;
    [Header("Кривая боунса позиции вверх (при направлении вниз)")]
    public AnimationCurve OnFellPositionCurveUp;
    [Header("Координата отклонения позиции")]
    public float OnFellDeltaPosition;
    [Header("Кривая боунса скейла вверх (при направлении вниз)")]
    public AnimationCurve OnFellScaleCurveUp;
    [Header("Координата отклонения скейла по X")]
    public float OnFellDeltaScaleX;
    [Header("Координата отклонения скейла по Y")]
    public float OnFellDeltaScaleY;

    [Header("Третий этап, когда элемент летит в исходную точку")]
    [Header("Время боунса вниз (при направлении вниз)")]
    public float OnFellTimeDown;
    [Header("Кривая боунса скейла вниз (при направлении вниз)")]
    public AnimationCurve OnFellScaleCurveDown;
    [Header("Кривая боунса позиции вниз (при направлении вниз)")]
    public AnimationCurve OnFellPositionCurveDown;
    
    private static BlockTweenParams _self;

    /// <summary>
    /// Reading before any Awake has run logs an error and returns null.
    /// </summary>
    public static BlockTweenParams Instance
    {
        get
        {
            if (_self == null)
            {
                Debug.LogError("BlockTweenParams was not created or wasnt awaken");
            }
            return _self;
        }
        set
        {
            // A second non-null registration logs an error but still replaces the held instance;
            // assigning null clears it without a message.
            if (_self != null && value != null)
            {
                Debug.LogError("Multiple BlockTweenParams objects");
            }
            _self = value;
        }
    }

    private void Awake()
    {
        Instance = this;
    }
}
