/*
 * Tag values that OriginalSpan scans for before a span's start and stop dates.
 */
namespace GalvoRia.Archive.ReaderClient.Enums
{
	internal enum SpanType : int
	{
		BeginSpan = -1,
		EndSpan = -2
	}
}
