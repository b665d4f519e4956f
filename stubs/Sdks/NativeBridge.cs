// Stand-in for the SDKs' native-to-Unity message bridge: answers reach the game on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class NativeBridge : MonoBehaviour
{
    static NativeBridge instance;
    readonly Queue<Action> pending = new Queue<Action>();

    // Queues an SDK answer; it runs in the next frame's Update, as a native message would.
    internal static void Post(Action answer)
    {
        if (instance == null)
        {
            instance = new GameObject("NativeBridge").AddComponent<NativeBridge>();
        }
        instance.pending.Enqueue(answer);
    }

    void Update()
    {
        // Answers posted while running wait for the next frame.
        int count = pending.Count;
        while (count-- > 0)
        {
            pending.Dequeue()();
        }
    }
}
