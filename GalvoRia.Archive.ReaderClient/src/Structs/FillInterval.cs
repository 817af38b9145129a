/*
 * A run of filled days from Start to Final, both inclusive.
 */
using System;

namespace GalvoRia.Archive.ReaderClient.Structs
{
	public struct FillInterval
	{
		public DateTime Start;
		public DateTime Final;
	}
}
