// Stands in for the Loom threading helper (worker threads, main-thread queue).
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// RunAsync runs an action on a background thread (an exception there is logged, not thrown).
/// QueueOnMainThread queues an action that the Loom component runs on the main thread in its
/// next Update. The component (on a hidden object kept across scenes) is made by RunAsync, on
/// the main thread, because the engine's objects are not made from workers.
/// </summary>
public class Loom : MonoBehaviour
{
    private static Loom s_Current;
    private static readonly List<Action> s_Queue = new List<Action>();
    private static readonly List<Thread> s_Threads = new List<Thread>();

    private static Loom Current
    {
        get
        {
            if (s_Current == null)
            {
                GameObject go = new GameObject("Loom");
                DontDestroyOnLoad(go);
                s_Current = go.AddComponent<Loom>();
            }
            return s_Current;
        }
    }

    public static Thread RunAsync(Action a)
    {
        _ = Current;
        Thread thread = new Thread(() =>
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        });
        thread.IsBackground = true;
        lock (s_Threads)
        {
            s_Threads.Add(thread);
        }
        thread.Start();
        return thread;
    }

    public static void QueueOnMainThread(Action<object> taction, object tparam)
    {
        lock (s_Queue)
        {
            s_Queue.Add(() => taction(tparam));
        }
    }

    private void Update()
    {
        // Frames here run faster than real time, so a frame waits for the workers it has started.
        Thread[] threads;
        lock (s_Threads)
        {
            threads = s_Threads.ToArray();
            s_Threads.Clear();
        }
        foreach (Thread thread in threads)
        {
            thread.Join(5000);
        }
        Action[] actions;
        lock (s_Queue)
        {
            actions = s_Queue.ToArray();
            s_Queue.Clear();
        }
        foreach (Action action in actions)
        {
            action();
        }
    }

    private void OnDestroy()
    {
        if (s_Current == this)
        {
            lock (s_Queue)
            {
                s_Queue.Clear();
            }
        }
    }
}
