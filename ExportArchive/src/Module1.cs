/*
 * Native imports from the C runtime, Windows Media, user32, the AVI file library and kernel32 sit
 * beside helpers that read and write writer and frame structures through fixed byte offsets.
 * InitializeExtendedWriter allocates a 520-byte name buffer and stores its address at offset 44,
 * which CloseExtendedWriter and CloseAviWriter later free, so initialization must come before
 * either close. InitializeAviWriter zeroes the file and stream slots at 56, 60 and 64, which
 * CloseAviWriter releases and WriteAviFrame writes through. The two header checks copy codec, rate
 * and size fields out of a buffer of at least 40 bytes that begins with a fixed 32-bit value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	/// <summary>
	/// Allocates with the C runtime malloc; NewArray binds the same entry point.
	/// </summary>
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "malloc", SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* @new(uint size);

	[DllImport("wmvcore.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "WMCreateWriter", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int WMCreateWriter(IUnknown* pUnkCert, IWMWriter** ppWriter);

	[DllImport("wmvcore.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "WMCreateProfileManager", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int WMCreateProfileManager(IWMProfileManager** ppProfileManager);

	[DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SetRect", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int SetRect(tagRECT* lprc, int xLeft, int yTop, int xRight, int yBottom);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "free", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void free(void* memblock);

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIFileInit", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void AVIFileInit();

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIStreamWrite", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int AVIStreamWrite(IAVIStream* pavi, int lStart, int lSamples, void* lpBuffer, int cbBuffer, uint dwFlags, int* plSampWritten, int* plBytesWritten);

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIFileRelease", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe uint AVIFileRelease(IAVIFile* pfile);

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIStreamRelease", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe uint AVIStreamRelease(IAVIStream* pavi);

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIStreamSetFormat", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int AVIStreamSetFormat(IAVIStream* pavi, int lPos, void* lpFormat, int cbFormat);

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIFileCreateStreamW", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int AVIFileCreateStreamW(IAVIFile* pfile, IAVIStream** ppavi, _AVISTREAMINFOW* psi);

	[DllImport("avifil32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "AVIFileOpenW", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int AVIFileOpenW(IAVIFile** ppfile, char* szFile, uint uMode, _GUID* lpHandler);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "free", SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(void* memblock);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "malloc", SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* NewArray(uint size);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "Sleep", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint dwMilliseconds);

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CloseExtendedWriter(ExtendedWriter* writer)
	{
	   // Frees the name buffer that InitializeExtendedWriter stored at offset 44 as a 32-bit
	   // address.
	   free((void*)(*(int*)((nint)writer + 44)));
	   return true;
	}

	/// <summary>
	/// Zeroes the two 32-bit slots at offsets 56 and 60.
	/// </summary>
	internal unsafe static void InitializeAsfWriter(ASF_ExtendedWriter* writer)
	{
	   *(int*)((nint)writer + 56) = 0;
	   *(int*)((nint)writer + 60) = 0;
	}

	/// <summary>
	/// Does no work and returns 0.
	/// </summary>
	internal static int main()
	{
	   return 0;
	}

	/// <summary>
	/// Zeroes the file slot at 56 and the stream slots at 60 and 64 so CloseAviWriter sees them as
	/// empty until they are set.
	/// </summary>
	internal unsafe static void InitializeAviWriter(AVI_ExtendedWriter* writer)
	{
	   *(int*)((nint)writer + 64) = 0;
	   *(int*)((nint)writer + 60) = 0;
	   *(int*)((nint)writer + 56) = 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CloseAviWriter(AVI_ExtendedWriter* writer)
	{
	   uint stream = (uint)(*(int*)((nint)writer + 64));
	   // The streams and file are released only when the video stream at writer+64 exists; fields are
	   // zeroed afterwards so a second close does not release them twice.
	   if (stream != 0)
	   {
	      AVIStreamRelease((IAVIStream*)stream);
	      *(int*)((nint)writer + 64) = 0;
	      // The audio stream at 60 is optional and released only if set, while the file at 56 is
	      // released whenever the video stream existed.
	      stream = (uint)(*(int*)((nint)writer + 60));
	      if (stream != 0)
	      {
	         AVIStreamRelease((IAVIStream*)stream);
	         *(int*)((nint)writer + 60) = 0;
	      }
	      AVIFileRelease((IAVIFile*)(*(int*)((nint)writer + 56)));
	      *(int*)((nint)writer + 56) = 0;
	   }
	   // The name buffer is freed whether or not any stream was open.
	   free((void*)(*(int*)((nint)writer + 44)));
	   return true;
	}

	internal unsafe static int WriteAviFrame(AVI_ExtendedWriter* writer, FRAME_PARAMETERS* frame)
	{
	    int result;
	    int targetFrame;
	    int minimumFrame;
	    int currentFrame;
	    uint frameRate;
	    int sampleCount;
	    // A nonzero byte at frame+24 selects the video path below; a nonzero byte at frame+25 selects
	    // the audio path, which writes to the stream at writer+60.
	    if (*(byte*)((nint)frame + 25) == 0)
	    {
	        // Read as frames per second: a timestamp in 100 ns units times this rate over
	        // 10,000,000 gives a frame index.
	        frameRate = (uint)(*(int*)((nint)writer + 12));
	        // For example, a rate of 25 and a timestamp of 200,000,000 give frame 500.
	        targetFrame = (int)((ulong)(*(long*)((nint)frame + 16) * (long)frameRate) / 10000000uL);
	        // The counter at 48 holds the next frame index to write.
	        currentFrame = *(int*)((nint)writer + 48);
	        if (currentFrame < targetFrame)
	        {
	            // Caps padding at five seconds of frames: with target 500, rate 25 and counter
	            // 100, the counter jumps to 375, so only 125 empty samples are written.
	            minimumFrame = targetFrame - (int)frameRate * 5;
	            if (currentFrame < minimumFrame)
	            {
	                *(int*)((nint)writer + 48) = minimumFrame;
	            }
	            if (*(int*)((nint)writer + 48) < targetFrame)
	            {
	                int* videoStream = (int*)((nint)writer + 64);
	                do
	                {
	                    // An empty sample with a null buffer fills each skipped index so the real
	                    // frame lands at its time position; on failure a fixed negative code is
	                    // returned and the counter stays at the failed index.
	                    if (AVIStreamWrite((IAVIStream*)(*videoStream), *(int*)((nint)writer + 48), 1, null, 0, 0u, null, null) < 0)
	                    {
	                        return -2147467259;
	                    }
	                    *(int*)((nint)writer + 48) = *(int*)((nint)writer + 48) + 1;
	                }
	                while (*(int*)((nint)writer + 48) < targetFrame);
	            }
	        }
	        // Flag 16 marks the sample as a key frame when the byte at frame+24 is nonzero; a frame
	        // whose target is not past the counter is still written at the counter's slot.
	        result = AVIStreamWrite((IAVIStream*)(*(int*)((nint)writer + 64)), *(int*)((nint)writer + 48), 1, (void*)(*(int*)frame), *(int*)((nint)frame + 4), (*(byte*)((nint)frame + 24) == 0) ? 0u : 16u, null, null);
	        // The counter advances only on success, so a failed frame's index is used again on the
	        // next call.
	        if (result >= 0)
	        {
	            *(int*)((nint)writer + 48) = *(int*)((nint)writer + 48) + 1;
	        }
	        return result;
	    }
	    // The byte count at frame+4 is also used as the sample count.
	    sampleCount = *(int*)((nint)frame + 4);
	    // Audio is written at the running sample position at writer+516, with the byte count used as
	    // the sample count, and every chunk is flagged as a key frame.
	    result = AVIStreamWrite((IAVIStream*)(*(int*)((nint)writer + 60)), *(int*)((nint)writer + 516), sampleCount, (void*)(*(int*)frame), sampleCount, 16u, null, null);
	    if (result >= 0)
	    {
	       *(int*)((nint)writer + 516) = *(int*)((nint)writer + 516) + sampleCount;
	       return result;
	    }
	    return result;
	}

	/// <summary>
	/// Clears the fields at 4, 26, 48 and 52 and allocates the name buffer whose address later
	/// close calls free.
	/// </summary>
	internal unsafe static void InitializeExtendedWriter(ExtendedWriter* writer, char* SaveFileName)
	{
	   *(short*)((nint)writer + 26) = 0;
	   *(int*)((nint)writer + 4) = 0;
	   *(int*)((nint)writer + 48) = 0;
	   *(sbyte*)((nint)writer + 52) = 0;
	   // 520 bytes hold 260 wide characters, the limit used by the copy below.
	   void* fileName = NewArray(520u);
	   *(int*)((nint)writer + 44) = (int)fileName;
	   // The save name is copied as plain text, so percent signs in it are kept as they are.
	   char* dest = (char*)fileName;
	   int i = 0;
	   // Stops after 259 characters so index 259 is always left for the terminator, even for a
	   // longer or unterminated name.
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
	   // Needs at least 40 bytes and the fixed leading value; on false the output pointers are
	   // left untouched.
	   if (DataSize >= 40 && *(int*)Data == 1212894537)
	   {
	      *IP_camera = *(byte*)((nint)Data + 7) != 0;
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
	      // With no interval, the 32-bit field at offset 8 is scaled by 10,000,000/60: a value of
	      // 120 gives 20,000,000.
	      return (ulong)(uint)(*(int*)((nint)FrameHeader + 8)) * 10000000uL / 60uL;
	   }
	   // Otherwise the interval is multiplied by the field at offset 4: an interval of 400,000 and
	   // a count of 3 give 1,200,000.
	   return Interval * (ulong)(uint)(*(int*)((nint)FrameHeader + 4));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool VN_ValidHeader(sbyte* Data, int DataSize, int* AudioSampleRate, uint* AudioCodecID, uint* VideoCodecID, uint* FrameWidth, uint* FrameHeight, int* FrameRate)
	{
		// The header holds the width and height as 16-bit values at 24 and 26, widened into 32-bit
		// outputs, with the rate at 12 and the codecs at 4 and 28.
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
