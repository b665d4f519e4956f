/*
 * Pools StringBuilder instances per managed thread, keying each thread's own ring buffer by thread
 * id and creating it on first use. GetObject takes a builder from the calling thread's buffer or
 * makes a new one. Back clears a builder and queues it, dropping it when the buffer is full.
 * Static counters tally creations, gets, returns and drops.
 */
using System.Collections.Generic;
using System.Text;

class ObjectPoolSB
{
    public static int iCreated = 0;
    public static int iGot = 0;
    public static int iBack = 0;
    public static int iDrop = 0;

    private static Dictionary<int, ObjectPoolSBRingBuffer> m_poolOfQueues
                    = new Dictionary<int, ObjectPoolSBRingBuffer>();

    public static ObjectPoolSBRingBuffer RingBuffer()
    {
        var key = System.Threading.Thread.CurrentThread.ManagedThreadId;

        ObjectPoolSBRingBuffer queue = null;
        if (!m_poolOfQueues.ContainsKey(key))
        {
            queue = new ObjectPoolSBRingBuffer();
            m_poolOfQueues.Add(key, queue);
        }
        else
        {
            queue = m_poolOfQueues[key];
        }

        return queue;
    }

    public static StringBuilder GetObject()
    {
        var myQueue = RingBuffer();
        iGot++;
        return myQueue.Get(ref iCreated);
    }

    public static void Back(StringBuilder obj)
    {
        if (obj == null)
        {
            return;
        }

        // Clearing before queuing means the next GetObject caller starts from empty text. Get
        // clears again as well.
        obj.Length = 0;

        var myQueue = RingBuffer();
        iBack++;
        myQueue.Put(obj, ref iDrop);
    }
}
