using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "malloc", SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* @new(uint p0);

	[DllImport("wmvcore.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "WMCreateWriter", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int WMCreateWriter(IUnknown* p0, IWMWriter** p1);

	[DllImport("wmvcore.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "WMCreateProfileManager", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int WMCreateProfileManager(IWMProfileManager** p0);

	[DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SetRect", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int SetRect(tagRECT* p0, int p1, int p2, int p3, int p4);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "free", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void free(void* p0);

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIFileInit", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void AVIFileInit();

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIStreamWrite", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int AVIStreamWrite(IAVIStream* p0, int p1, int p2, void* p3, int p4, uint p5, int* p6, int* p7);

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIFileRelease", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe uint AVIFileRelease(IAVIFile* p0);

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIStreamRelease", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe uint AVIStreamRelease(IAVIStream* p0);

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIStreamSetFormat", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int AVIStreamSetFormat(IAVIStream* p0, int p1, void* p2, int p3);

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIFileCreateStreamW", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int AVIFileCreateStreamW(IAVIFile* p0, IAVIStream** p1, _AVISTREAMINFOW* p2);

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIFileOpenW", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int AVIFileOpenW(IAVIFile** p0, char* p1, uint p2, _GUID* p3);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "free", SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(void* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "malloc", SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* NewArray(uint p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "Sleep", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CloseExtendedWriter(ExtendedWriter* s)
	{
	   free((void*)(*(int*)((nint)s + 44)));
	   return true;
	}

	internal unsafe static void InitializeAsfWriter(ASF_ExtendedWriter* s)
	{
	   *(int*)((nint)s + 56) = 0;
	   *(int*)((nint)s + 60) = 0;
	}

	internal static int main()
	{
	   return 0;
	}

	internal unsafe static void InitializeAviWriter(AVI_ExtendedWriter* s)
	{
	   *(int*)((nint)s + 64) = 0;
	   *(int*)((nint)s + 60) = 0;
	   *(int*)((nint)s + 56) = 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CloseAviWriter(AVI_ExtendedWriter* s)
	{
	   uint stream = (uint)(*(int*)((nint)s + 64));
	   // The streams and file are released only when the video stream at s+64 exists; fields are
	   // zeroed afterwards so a second close does not release them twice.
	   if (stream != 0)
	   {
	      AVIStreamRelease((IAVIStream*)stream);
	      *(int*)((nint)s + 64) = 0;
	      stream = (uint)(*(int*)((nint)s + 60));
	      if (stream != 0)
	      {
	         AVIStreamRelease((IAVIStream*)stream);
	         *(int*)((nint)s + 60) = 0;
	      }
	      AVIFileRelease((IAVIFile*)(*(int*)((nint)s + 56)));
	      *(int*)((nint)s + 56) = 0;
	   }
	   // The file name buffer set up by InitializeExtendedWriter is freed on every close, so a
	   // writer must be closed only once.
	   free((void*)(*(int*)((nint)s + 44)));
	   return true;
	}

	internal unsafe static int WriteAviFrame(AVI_ExtendedWriter* s, FRAME_PARAMETERS* fp)
	{
	    int result;
	    int targetFrame;
	    int minimumFrame;
	    int currentFrame;
	    uint frameRate;
	    uint sampleCount;
	    // A nonzero byte at fp+24 selects the video path below; a nonzero byte at fp+25 selects
	    // the audio path, which writes to the stream at s+60.
	    if (*(byte*)((nint)fp + 25) == 0)
	    {
	        frameRate = (uint)(*(int*)((nint)s + 12));
	        // Frame time in 100 ns units times the stream rate, divided by 10,000,000, gives the
	        // frame index: at 25 fps, 20,000,000 (2 s) maps to frame 50.
	        targetFrame = (int)((ulong)(*(long*)((nint)fp + 16) * (long)(ulong)frameRate) / 10000000uL);
	        currentFrame = *(int*)((nint)s + 48);
	        if (currentFrame < targetFrame)
	        {
	            // Gaps are filled with at most five seconds of empty frames; at 25 fps and target
	            // 500, a counter at 100 jumps to 375 and only 125 empty frames are written.
	            minimumFrame = targetFrame - (int)frameRate * 5;
	            if (currentFrame < minimumFrame)
	            {
	                *(int*)((nint)s + 48) = minimumFrame;
	            }
	            if (*(int*)((nint)s + 48) < targetFrame)
	            {
	                AVI_ExtendedWriter* videoStream = (AVI_ExtendedWriter*)((nint)s + 64);
	                do
	                {
	                    // A null buffer of length zero writes an empty sample, so the player holds
	                    // the previous picture across the gap.
	                    if (AVIStreamWrite((IAVIStream*)(*(int*)videoStream), *(int*)((nint)s + 48), 1, null, 0, 0u, null, null) < 0)
	                    {
	                        // This value is E_FAIL; the counter keeps the index of the slot that
	                        // failed.
	                        return -2147467259;
	                    }
	                    *(int*)((nint)s + 48) = *(int*)((nint)s + 48) + 1;
	                }
	                while (*(int*)((nint)s + 48) < targetFrame);
	            }
	        }
	        // Flag 16 marks the sample as a key frame when the byte at fp+24 is nonzero; a frame
	        // whose target is not past the counter is still written at the counter's slot.
	        result = AVIStreamWrite((IAVIStream*)(*(int*)((nint)s + 64)), *(int*)((nint)s + 48), 1, (void*)(*(int*)fp), *(int*)((nint)fp + 4), (*(byte*)((nint)fp + 24) == 0) ? 0u : 16u, null, null);
	        // The counter advances only on success, so a failed write is retried at the same
	        // index.
	        if (result >= 0)
	        {
	            *(int*)((nint)s + 48) = *(int*)((nint)s + 48) + 1;
	        }
	        return result;
	    }
	    sampleCount = (uint)(*(int*)((nint)fp + 4));
	    // Audio is written at the running sample position at s+516, with the byte count used as
	    // the sample count, and every chunk is flagged as a key frame.
	    result = AVIStreamWrite((IAVIStream*)(*(int*)((nint)s + 60)), *(int*)((nint)s + 516), (int)sampleCount, (void*)(*(int*)fp), (int)sampleCount, 16u, null, null);
	    if (result >= 0)
	    {
	       *(int*)((nint)s + 516) = *(int*)((nint)s + 516) + (int)sampleCount;
	       return result;
	    }
	    return result;
	}

	internal unsafe static void InitializeExtendedWriter(ExtendedWriter* s, char* SaveFileName)
	{
	   *(short*)((nint)s + 26) = 0;
	   *(int*)((nint)s + 4) = 0;
	   *(int*)((nint)s + 48) = 0;
	   *(sbyte*)((nint)s + 52) = 0;
	   // 520 bytes hold 260 wide characters, the limit used by the copy below.
	   void* ptr = NewArray(520u);
	   *(int*)((nint)s + 44) = (int)ptr;
	   // The save name is copied as plain text, so percent signs in it are kept as they are.
	   char* dest = (char*)ptr;
	   int i = 0;
	   while (i < 259 && SaveFileName[i] != '\0')
	   {
	      dest[i] = SaveFileName[i];
	      i++;
	   }
	   dest[i] = '\0';
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HIK_ValidHeader(sbyte* Data, int DataSize, bool* IP_camera, int* AudioSampleRate, uint* AudioCodecID, uint* VideoCodecID)
	{
	   // A header needs at least 40 bytes and must start with the given four-byte magic value;
	   // output parameters are left untouched when it does not match.
	   if (DataSize >= 40 && *(int*)Data == 1212894537)
	   {
	      *(bool*)IP_camera = *(byte*)((nint)Data + 7) != 0;
	      *AudioSampleRate = *(int*)((nint)Data + 12);
	      *(int*)AudioCodecID = *(int*)((nint)Data + 8);
	      *(int*)VideoCodecID = *(int*)((nint)Data + 16);
	      return true;
	   }
	   return false;
	}

	internal unsafe static ulong FrameTimeTo100ns(ulong Interval, HIK_FRAME_HEADER* FrameHeader)
	{
	   if (Interval == 0L)
	   {
	      // With no interval, the field at header offset 8 counts sixtieths of a second: 120 gives
	      // 20,000,000, which is 2 s in 100 ns units.
	      return (ulong)(uint)(*(int*)((nint)FrameHeader + 8)) * 10000000uL / 60uL;
	   }
	   // Otherwise the field at offset 4 is a tick count scaled by Interval.
	   return Interval * (ulong)(uint)(*(int*)((nint)FrameHeader + 4));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool VN_ValidHeader(sbyte* Data, int DataSize, int* AudioSampleRate, uint* AudioCodecID, uint* VideoCodecID, uint* FrameWidth, uint* FrameHeight, int* FrameRate)
	{
		// Width and height are 16-bit fields; the remaining values are 32-bit, read from fixed
		// offsets within the 40-byte header.
		if ((uint)DataSize >= 40 && *(int*)Data == 1447969878)
		{
			*(int*)FrameWidth = *(ushort*)((nint)Data + 24);
			*(int*)FrameHeight = *(ushort*)((nint)Data + 26);
			*AudioSampleRate = *(int*)((nint)Data + 36);
			*(int*)AudioCodecID = *(int*)((nint)Data + 28);
			*FrameRate = *(int*)((nint)Data + 12);
			*(int*)VideoCodecID = *(int*)((nint)Data + 4);
			return true;
		}
		return false;
	}
}
