// Replacement for the UnbiasedTime plug-in (outside code): the device's clock of the engine stand-in.
using System;

public class UnbiasedTime
{
    public static readonly UnbiasedTime Instance = new UnbiasedTime();

    public DateTime Now() => UnityEngine.Engine.clock;
}
