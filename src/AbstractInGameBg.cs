/*
 * MonoBehaviour base requiring subclasses to raise a self-reporting event and implement update.
 */
using UnityEngine;
using System;

public abstract class AbstractInGameBg : MonoBehaviour
{
    public abstract event Action<AbstractInGameBg>  bgSettedEventHandler;


    public abstract void update();
}
