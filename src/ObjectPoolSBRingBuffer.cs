/*
 * Fixed 100-slot FIFO queue of StringBuilders. Put writes at iEnd and Get reads at iStart, both
 * wrapping modulo iSize. iCount separates full from empty, since iStart equals iEnd in both
 * states. A Put on a full buffer bumps the caller's drop counter, and a Get on an empty one
 * creates a builder and bumps the creation counter.
 */
using System.Text;

class ObjectPoolSBRingBuffer
{
    int iCount = 0;
    int iStart = 0;
    int iEnd = 0;
    StringBuilder[] RingBuffer = new StringBuilder[100];
    int iSize = 100;

    public void Put(StringBuilder elem, ref int iDrop)
    {
        if (iCount == iSize)
        {
            iDrop++;
            return;
        }
        RingBuffer[iEnd] = elem;
        // Wraps to the first slot: iEnd 99 becomes 0.
        iEnd = ++iEnd % iSize;
        iCount++;
    }

    public StringBuilder Get(ref int iCreated)
    {
        if (iCount == 0)
        {
            iCreated++;
            return new StringBuilder() { Length = 0 };
        }
        var outStr = RingBuffer[iStart];
        outStr.Length = 0;
        iStart = ++iStart % iSize;
        iCount--;
        return outStr;
    }
}
