/*
 * Computes a reflected CRC-32 from a 256-entry lookup table that the constructor builds from the
 * generator constant. Calculate converts each element to a byte, folds it through the table and
 * inverts the result. Conversion failures are rethrown wrapped in a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvoTo.Libreria
{
	public class Crc32
	{
		private const uint s_generator = 0xEDB88320;
		private readonly uint[] m_checksumTable;

		public Crc32()
		{
			m_checksumTable = Enumerable.Range(0, 256).Select(i =>
			{
				var checksumRegister = (uint) i;
				// Each table entry takes eight shift steps, one per bit of its index byte.
				for (var j = 0; j < 8; j++)
					checksumRegister = ((checksumRegister & 1) != 0) ? s_generator ^ (checksumRegister >> 1)
						: (checksumRegister >> 1);
				return checksumRegister;
			}).ToArray();
		}

		public uint Calculate<T>(IEnumerable<T> byteStream)
	    {
	        try
	        {
	            // An empty sequence gives ~0xFFFFFFFF, which is 0.
	            return ~byteStream.Aggregate(0xFFFFFFFF, (checksumRegister, currentByte) => ( m_checksumTable[(checksumRegister & 0xFF) ^ System.Convert.ToByte(currentByte)] ^ (checksumRegister >> 8)));
	        }

	        catch (FormatException ex)
	        {
	            throw new Exception("Could not read the stream out as bytes.", ex);
	        }

	        catch (OverflowException ex)
	        {
	            throw new Exception("Could not read the stream out as bytes.", ex);
	        }

	        catch (InvalidCastException ex)
	        {
	            throw new Exception("Could not read the stream out as bytes.", ex);
	        }
		}
	}
}
