/*
 * Reports itself set as soon as update is called, with no transition.
 */
using System;

public class SimpleInGameBg : AbstractInGameBg
{
    public override event Action<AbstractInGameBg> bgSettedEventHandler;

    public override void update()
    {
        if (bgSettedEventHandler != null)
        {
            bgSettedEventHandler(this);
        }
    }
}
