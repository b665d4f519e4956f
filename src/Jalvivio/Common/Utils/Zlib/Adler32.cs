namespace Jalvivio.Common.Utils.Zlib
{
	/// <summary>
	/// Computes an Adler-32 checksum.
	/// </summary>
	/// <remarks>
	/// The Adler-32 checksum is a checksum algorithm which was invented by Mark Adler.
	/// It is much faster than the CRC32 algorithm yet still provides an extremely low 
	/// probability of undetected errors.
	/// 
	/// The Adler-32 algorithm is much faster than the CRC32 algorithm yet still 
	/// provides an extremely low probability of undetected errors.
	/// 
	/// The modulo on unsigned long accumulators can be delayed for 5552 bytes, so 
	/// the modulo operation time is negligible.
	/// </remarks>
	internal sealed class Adler32
	{
		// largest prime smaller than 65536
		private const int BASE = 65521;
		// NMAX is the largest n such that 255n(n+1)/2 + (n+1)(BASE-1) <= 2^32-1
		private const int NMAX = 5552;

		public Adler32 ()
		{
		}

		/// <summary>
		/// A null buffer returns 1, the initial checksum, which is s1 = 1 and s2 = 0. For example,
		/// starting from 1, the byte 97 gives s1 = 98 and s2 = 98, returning 0x00620062.
		/// </summary>
		internal long adler32(long adler, byte[] buf, int index, int len)
		{
			if (buf == null)
			{
				return 1L;
			}
			long s1 = adler & 0xffff;
			long s2 = (adler >> 16) & 0xffff;
			while (len > 0)
			{
				// Reduces at most once per NMAX bytes. At n = 5552 the bound 255·n(n+1)/2 +
				// (n+1)(BASE−1) equals 4,294,690,200, which is still ≤ 2^32−1.
				int k = len < NMAX ? len : NMAX;
				len -= k;

			    // Unrolled by 16. The loop below handles the remaining k < 16 bytes.
			    for (; k >= 16; k -= 16)
			    {
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			        s1 += buf[index++]&0xff; s2 += s1;
			    }
				if (k != 0)
					do
					{
						s1 += buf[index++]&0xff;
						s2 += s1;
					}
					while (--k != 0);
				s1 %= BASE;
				s2 %= BASE;
			}
			return ((s2 << 16) | s1);
		}
	}
}
