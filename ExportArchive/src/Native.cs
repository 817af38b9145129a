using System;
using System.Runtime.InteropServices;

// Native types that Module1 names, at the global level where Module1 stands. The structs are the
// 32-bit layouts: pointers and COM handles are kept in 32-bit ints, as Module1 reads them.

// Windows SDK COM interfaces and the GUID, handled only through pointers.
internal struct IUnknown { }
internal struct IWMWriter { }
internal struct IWMProfileManager { }
internal struct IAVIFile { }
internal struct IAVIStream { }
internal struct _GUID { }

internal struct tagRECT
{
	internal int left;
	internal int top;
	internal int right;
	internal int bottom;
}

internal struct _AVISTREAMINFOW
{
	internal uint fccType;
	internal uint fccHandler;
	internal uint dwFlags;
	internal uint dwCaps;
	internal ushort wPriority;
	internal ushort wLanguage;
	internal uint dwScale;
	internal uint dwRate;
	internal uint dwStart;
	internal uint dwLength;
	internal uint dwInitialFrames;
	internal uint dwSuggestedBufferSize;
	internal uint dwQuality;
	internal uint dwSampleSize;
	internal tagRECT rcFrame;
	internal uint dwEditCount;
	internal uint dwFormatChangeCount;
	internal unsafe fixed char szName[64];
}

internal struct tagBITMAPINFOHEADER
{
	internal uint biSize;
	internal int biWidth;
	internal int biHeight;
	internal ushort biPlanes;
	internal ushort biBitCount;
	internal uint biCompression;
	internal uint biSizeImage;
	internal int biXPelsPerMeter;
	internal int biYPelsPerMeter;
	internal uint biClrUsed;
	internal uint biClrImportant;
}

internal struct _WMMediaType
{
	internal Guid majortype;
	internal Guid subtype;
	internal int bFixedSizeSamples;
	internal int bTemporalCompression;
	internal uint lSampleSize;
	internal Guid formattype;
	internal int pUnk;
	internal uint cbFormat;
	internal int pbFormat;
}

internal struct tagWMVIDEOINFOHEADER
{
	internal tagRECT rcSource;
	internal tagRECT rcTarget;
	internal uint dwBitRate;
	internal uint dwBitErrorRate;
	internal long AvgTimePerFrame;
	internal tagBITMAPINFOHEADER bmiHeader;
}

// The writer state shared by the AVI and ASF writers. InitializeExtendedWriter clears +4, +26, +48
// and +52; WriteAviFrame reads the frame rate at +12 and keeps the next frame index at +48.
[StructLayout(LayoutKind.Explicit, Size = 56)]
internal struct ExtendedWriter
{
	// Scale of the frame header's tick count to 100 ns units; 0 reads the time in sixtieths.
	[FieldOffset(4)] internal int Interval;
	[FieldOffset(8)] internal uint VideoCodecID;
	[FieldOffset(12)] internal uint FrameRate;
	[FieldOffset(16)] internal uint FrameWidth;
	[FieldOffset(20)] internal uint FrameHeight;
	// The wide-character file name that InitializeExtendedWriter allocates.
	[FieldOffset(44)] internal int FileName;
	// Nonzero once the file header has come and the output streams are open.
	[FieldOffset(52)] internal sbyte Opened;
}

// Module1 keeps the audio stream at +60 and the audio sample position at +516.
[StructLayout(LayoutKind.Explicit, Size = 520)]
internal struct AVI_ExtendedWriter
{
	[FieldOffset(0)] internal ExtendedWriter Base;
	[FieldOffset(56)] internal int File;
	[FieldOffset(64)] internal int VideoStream;
}

[StructLayout(LayoutKind.Explicit, Size = 64)]
internal struct ASF_ExtendedWriter
{
	[FieldOffset(0)] internal ExtendedWriter Base;
	[FieldOffset(56)] internal int Writer;
	[FieldOffset(60)] internal int ProfileManager;
}

// One sample for WriteAviFrame: the data, its time in 100 ns units and whether it is a key frame;
// a nonzero byte at +25 would make it audio.
[StructLayout(LayoutKind.Explicit, Size = 32)]
internal struct FRAME_PARAMETERS
{
	[FieldOffset(0)] internal int Data;
	[FieldOffset(4)] internal int DataSize;
	[FieldOffset(16)] internal long FrameTime;
	[FieldOffset(24)] internal bool KeyFrame;
}

// The head of a frame, read by FrameTimeTo100ns: a tick count at +4 and a time in sixtieths of a
// second at +8.
[StructLayout(LayoutKind.Explicit, Size = 12)]
internal struct HIK_FRAME_HEADER
{
}
