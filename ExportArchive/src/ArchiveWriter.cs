/*
 * Writes a downloaded archive span to a video file in the order InitWriter, WriteFrame for each
 * packet, then CloseWriter. InitWriter allocates the native writer block that all three share
 * through m_writer, and for ASF also creates the Windows Media profile manager and writer.
 * WriteFrame opens the output streams when the span's file header arrives. Any packet that arrives
 * before that header is dropped, because Opened is still 0. CloseWriter ends the writing, releases
 * the COM objects and frees the block.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: InternalsVisibleTo("ExportArchive.Tests")]

namespace ExportArchive
{
    /// <summary>
    /// Writes a downloaded archive span to an ASF (format 0) or AVI (format 1) file through Module1.
    /// The span begins with its 40-byte file header (HIK or VN), which gives the codec, frame rate and
    /// size; the output streams are made when it comes. Every other packet is one frame that begins
    /// with its frame header, and is written whole as one video sample at the frame's time.
    /// Windows only (avifil32, wmvcore, msvcrt), in a 32-bit process.
    /// </summary>
    public unsafe class ArchiveWriter
    {
        /// <summary>
        /// Any format above this value is rejected; format 0 selects ASF.
        /// </summary>
        private const uint AVI_FORMAT = 1;
        // A HIK header names no frame rate.
        private const uint DEFAULT_FRAME_RATE = 25;
        // An IP camera's frame header counts milliseconds.
        private const int TICKS_PER_MILLISECOND = 10000;
        /// <summary>
        /// Open mode passed to AVIFileOpenW: write access, creating the file.
        /// </summary>
        private const uint OF_WRITE_CREATE = 0x1001;
        /// <summary>
        /// Bits per second, used both in the video info header and in the ASF stream configuration.
        /// </summary>
        private const uint ASF_BITRATE = 8000000;
        /// <summary>
        /// Profile version passed to IWMProfileManager::CreateEmptyProfile.
        /// </summary>
        private const uint WMT_VER_9_0 = 0x90000;

        private static readonly Guid WMMEDIATYPE_Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
        private static readonly Guid WMFORMAT_VideoInfo = new Guid("05589F80-C356-11CE-BF01-00AA0055595A");
        private static readonly Guid IID_IWMMediaProps = new Guid("96406BCE-2B2B-11D3-B36B-00C04F6108FF");
        private static readonly Guid IID_IWMWriterAdvanced = new Guid("96406BE3-2B2B-11D3-B36B-00C04F6108FF");

        /// <summary>
        /// Set by InitWriter; it decides which writer struct m_writer points to and which path each
        /// later call takes.
        /// </summary>
        private uint m_format;
        /// <summary>
        /// Native block allocated by Module1; it is null before InitWriter and after CloseWriter.
        /// </summary>
        private ExtendedWriter* m_writer;
        // Time of the first frame; samples are timed from it.
        private ulong? m_startTime;

        public bool InitWriter(uint format, string fileName)
        {
            // An unknown format returns before anything is allocated.
            if (format > AVI_FORMAT)
                return false;

            m_format = format;
            // Cleared so that a reused instance times its samples from the new span's first frame.
            m_startTime = null;
            // The block is sized by format because the later casts read the larger layout: 520
            // bytes for AVI, 64 for ASF.
            m_writer = (ExtendedWriter*)Module1.@new(format == AVI_FORMAT ? (uint)sizeof(AVI_ExtendedWriter) : (uint)sizeof(ASF_ExtendedWriter));
            // The string stays pinned only for this call; per Native.cs, InitializeExtendedWriter
            // allocates the FileName that later calls read.
            fixed (char* name = fileName)
                Module1.InitializeExtendedWriter(m_writer, name);

            if (format == AVI_FORMAT)
            {
                Module1.InitializeAviWriter((AVI_ExtendedWriter*)m_writer);
                // AVIFile must be initialised before OpenAvi calls AVIFileOpenW.
                Module1.AVIFileInit();
                return true;
            }

            ASF_ExtendedWriter* s = (ASF_ExtendedWriter*)m_writer;
            Module1.InitializeAsfWriter(s);
            // A non-negative HRESULT means success; both COM pointers are stored in the struct's
            // int fields.
            if (Module1.WMCreateProfileManager((IWMProfileManager**)&s->ProfileManager) >= 0
                && Module1.WMCreateWriter(null, (IWMWriter**)&s->Writer) >= 0)
                return true;

            // Releases whichever COM object was created and frees the block; EndWriting is skipped
            // because Opened is still 0.
            CloseWriter();
            return false;
        }

        public void WriteFrame(byte* data, int size)
        {
            ExtendedWriter* s = m_writer;
            bool ipCamera = false;
            int audioSampleRate, frameRate;
            uint audioCodecID, videoCodecID, width, height;

            // A HIK header carries no size, so the width and height are 0; without an IP camera,
            // Interval 0 makes frame times read in sixtieths.
            if (Module1.HIK_ValidHeader((sbyte*)data, size, &ipCamera, &audioSampleRate, &audioCodecID, &videoCodecID))
                Open(videoCodecID, DEFAULT_FRAME_RATE, 0, 0, ipCamera ? TICKS_PER_MILLISECOND : 0);
            else if (Module1.VN_ValidHeader((sbyte*)data, size, &audioSampleRate, &audioCodecID, &videoCodecID, &width, &height, &frameRate))
                Open(videoCodecID, (uint)frameRate, width, height, 0);
            else if (s->Opened != 0 && size >= sizeof(HIK_FRAME_HEADER))
            {
                // The frame's time in 100 ns units, scaled by the Interval kept at open.
                ulong time = Module1.FrameTimeTo100ns((ulong)s->Interval, (HIK_FRAME_HEADER*)data);
                FRAME_PARAMETERS fp = default;
                fp.Data = (int)data;
                fp.DataSize = size;
                // The first frame sets m_startTime and so gets time 0. For example, with first
                // times 5,000,000 and 5,400,000, the second frame gets 400,000 (40 ms).
                fp.FrameTime = (long)(time - (m_startTime ??= time));
                // The frame header tells no key frame apart, so each frame is marked as one.
                fp.KeyFrame = true;
                // A failure HRESULT becomes an exception thrown from WriteFrame.
                Check(m_format == AVI_FORMAT ? Module1.WriteAviFrame((AVI_ExtendedWriter*)s, &fp) : WriteAsfFrame((ASF_ExtendedWriter*)s, &fp));
            }
        }

        public void CloseWriter()
        {
            // A second call, or a call after a failed InitWriter, returns at once.
            if (m_writer == null)
                return;

            if (m_format == AVI_FORMAT)
                Module1.CloseAviWriter((AVI_ExtendedWriter*)m_writer);
            else
            {
                ASF_ExtendedWriter* s = (ASF_ExtendedWriter*)m_writer;
                // EndWriting runs only when Open reached BeginWriting.
                if (s->Base.Opened != 0)
                    ((delegate* unmanaged[Stdcall]<void*, int>)Method((void*)s->Writer, 12))((void*)s->Writer); // IWMWriter::EndWriting
                // Only COM objects that InitWriter actually created are released.
                if (s->Writer != 0)
                    Release((void*)s->Writer);
                if (s->ProfileManager != 0)
                    Release((void*)s->ProfileManager);
                Module1.CloseExtendedWriter(m_writer);
            }
            Module1.delete(m_writer);
            // Cleared so that a later CloseWriter does nothing.
            m_writer = null;
        }

        // Keeps the stream values of the first file header and opens the output; a repeated header
        // is not a frame and is passed over.
        private void Open(uint videoCodecID, uint frameRate, uint width, uint height, int interval)
        {
            ExtendedWriter* s = m_writer;
            // Opened is set only after opening succeeds. If OpenAvi or OpenAsf throws, it stays 0,
            // so frames keep being skipped and a later header tries again.
            if (s->Opened != 0)
                return;

            s->VideoCodecID = videoCodecID;
            s->FrameRate = frameRate;
            s->FrameWidth = width;
            s->FrameHeight = height;
            s->Interval = interval;
            if (m_format == AVI_FORMAT)
                OpenAvi((AVI_ExtendedWriter*)s);
            else
                OpenAsf((ASF_ExtendedWriter*)s);
            s->Opened = 1;
        }

        private static void OpenAvi(AVI_ExtendedWriter* s)
        {
            // The stream format is built from the values just stored by Open.
            tagBITMAPINFOHEADER format = BitmapHeader(&s->Base);
            _AVISTREAMINFOW info = default;
            info.fccType = 0x73646976; // streamtypeVIDEO, "vids"
            info.fccHandler = s->Base.VideoCodecID;
            info.dwScale = 1;
            // Over a scale of 1, this gives frames per second, e.g. 25/1.
            info.dwRate = s->Base.FrameRate;
            // The suggested buffer is the size of one uncompressed 24-bit frame.
            info.dwSuggestedBufferSize = format.biSizeImage;
            Module1.SetRect(&info.rcFrame, 0, 0, format.biWidth, format.biHeight);

            // The file, the stream and its format must exist in this order before
            // Module1.WriteAviFrame can add frames.
            Check(Module1.AVIFileOpenW((IAVIFile**)&s->File, (char*)s->Base.FileName, OF_WRITE_CREATE, null));
            Check(Module1.AVIFileCreateStreamW((IAVIFile*)s->File, (IAVIStream**)&s->VideoStream, &info));
            Check(Module1.AVIStreamSetFormat((IAVIStream*)s->VideoStream, 0, &format, sizeof(tagBITMAPINFOHEADER)));
        }

        // One compressed video stream, written as it comes (no input format), in a profile of its own.
        private static void OpenAsf(ASF_ExtendedWriter* s)
        {
            // COM pointers are read back from the struct's 32-bit int fields.
            void* manager = (void*)s->ProfileManager, writer = (void*)s->Writer, profile, config, props;
            tagWMVIDEOINFOHEADER format = default;
            format.bmiHeader = BitmapHeader(&s->Base);
            Module1.SetRect(&format.rcSource, 0, 0, format.bmiHeader.biWidth, format.bmiHeader.biHeight);
            format.rcTarget = format.rcSource;
            format.dwBitRate = ASF_BITRATE;
            // Frame length in 100 ns units; at 25 fps this is 400,000.
            format.AvgTimePerFrame = 10000000 / s->Base.FrameRate;

            _WMMediaType type = default;
            type.majortype = WMMEDIATYPE_Video;
            // Same pattern as WMMEDIATYPE_Video, with the codec's FourCC in the first field.
            type.subtype = new Guid((int)s->Base.VideoCodecID, 0, 0x10, 0x80, 0, 0, 0xAA, 0, 0x38, 0x9B, 0x71);
            type.bTemporalCompression = 1;
            type.formattype = WMFORMAT_VideoInfo;
            type.cbFormat = (uint)sizeof(tagWMVIDEOINFOHEADER);
            // Points at a local, which stays valid because SetMediaType is called before this
            // method returns.
            type.pbFormat = (int)&format;

            // The GUIDs are copied to locals because their addresses are passed and readonly
            // fields cannot be.
            Guid video = WMMEDIATYPE_Video, mediaProps = IID_IWMMediaProps;
            Check(((delegate* unmanaged[Stdcall]<void*, uint, void**, int>)Method(manager, 3))(manager, WMT_VER_9_0, &profile)); // IWMProfileManager::CreateEmptyProfile
            Check(((delegate* unmanaged[Stdcall]<void*, Guid*, void**, int>)Method(profile, 15))(profile, &video, &config)); // IWMProfile::CreateNewStream
            // Stream number 1 is the one WriteAsfFrame writes to.
            Check(((delegate* unmanaged[Stdcall]<void*, ushort, int>)Method(config, 5))(config, 1)); // IWMStreamConfig::SetStreamNumber
            Check(((delegate* unmanaged[Stdcall]<void*, uint, int>)Method(config, 11))(config, ASF_BITRATE)); // IWMStreamConfig::SetBitrate
            Check(((delegate* unmanaged[Stdcall]<void*, uint, int>)Method(config, 13))(config, 3000)); // IWMStreamConfig::SetBufferWindow, ms
            Check(((delegate* unmanaged[Stdcall]<void*, Guid*, void**, int>)Method(config, 0))(config, &mediaProps, &props)); // QueryInterface
            Check(((delegate* unmanaged[Stdcall]<void*, _WMMediaType*, int>)Method(props, 5))(props, &type)); // IWMMediaProps::SetMediaType
            // Each reference is released once the object that needs it has been handed over.
            Release(props);
            Check(((delegate* unmanaged[Stdcall]<void*, void*, int>)Method(profile, 13))(profile, config)); // IWMProfile::AddStream
            Release(config);
            Check(((delegate* unmanaged[Stdcall]<void*, void*, int>)Method(writer, 4))(writer, profile)); // IWMWriter::SetProfile
            Release(profile);
            Check(((delegate* unmanaged[Stdcall]<void*, char*, int>)Method(writer, 5))(writer, (char*)s->Base.FileName)); // IWMWriter::SetOutputFilename
            Check(((delegate* unmanaged[Stdcall]<void*, uint, void*, int>)Method(writer, 8))(writer, 0, null)); // IWMWriter::SetInputProps
            // Must come last; samples can be written only after BeginWriting.
            Check(((delegate* unmanaged[Stdcall]<void*, int>)Method(writer, 11))(writer)); // IWMWriter::BeginWriting
        }

        // The ASF counterpart of Module1.WriteAviFrame: the frame goes as one stream sample at its time.
        private static int WriteAsfFrame(ASF_ExtendedWriter* s, FRAME_PARAMETERS* fp)
        {
            void* writer = (void*)s->Writer, sample, advanced;
            byte* buffer;
            Guid writerAdvanced = IID_IWMWriterAdvanced;
            // The sample holds exactly the frame's bytes; on failure its HRESULT is returned
            // without a write.
            int result = ((delegate* unmanaged[Stdcall]<void*, uint, void**, int>)Method(writer, 13))(writer, (uint)fp->DataSize, &sample); // IWMWriter::AllocateSample
            if (result < 0)
                return result;

            ((delegate* unmanaged[Stdcall]<void*, byte**, int>)Method(sample, 6))(sample, &buffer); // INSSBuffer::GetBuffer
            // The whole packet is copied, frame header included.
            Buffer.MemoryCopy((void*)fp->Data, buffer, fp->DataSize, fp->DataSize);
            ((delegate* unmanaged[Stdcall]<void*, uint, int>)Method(sample, 4))(sample, (uint)fp->DataSize); // INSSBuffer::SetLength
            result = ((delegate* unmanaged[Stdcall]<void*, Guid*, void**, int>)Method(writer, 0))(writer, &writerAdvanced, &advanced); // QueryInterface
            if (result >= 0)
            {
                // IWMWriterAdvanced::WriteStreamSample to stream 1; flag 1 is WM_SF_CLEANPOINT.
                result = ((delegate* unmanaged[Stdcall]<void*, ushort, ulong, uint, ulong, uint, void*, int>)Method(advanced, 7))(
                    advanced, 1, (ulong)fp->FrameTime, (uint)(fp->FrameTime / 10000), 0, fp->KeyFrame ? 1u : 0u, sample);
                Release(advanced);
            }
            // The sample is released whether or not the write succeeded.
            Release(sample);
            // Returns the HRESULT for WriteFrame to check.
            return result;
        }

        private static tagBITMAPINFOHEADER BitmapHeader(ExtendedWriter* s)
        {
            tagBITMAPINFOHEADER header = default;
            header.biSize = (uint)sizeof(tagBITMAPINFOHEADER);
            header.biWidth = (int)s->FrameWidth;
            header.biHeight = (int)s->FrameHeight;
            header.biPlanes = 1;
            // A 24-bit layout, so the image size is width × height × 3; for example, 704 × 576
            // gives 1,216,512, and a HIK header's 0 × 0 gives 0.
            header.biBitCount = 24;
            header.biCompression = s->VideoCodecID;
            header.biSizeImage = s->FrameWidth * s->FrameHeight * 3;
            return header;
        }

        // The COM method in the given slot of the object's table.
        private static void* Method(void* obj, int slot)
        {
            // The first pointer of a COM object points to its method table; slot 0 is
            // QueryInterface and slot 2 is Release.
            return (*(void***)obj)[slot];
        }

        private static void Release(void* obj)
        {
            ((delegate* unmanaged[Stdcall]<void*, uint>)Method(obj, 2))(obj);
        }

        private static void Check(int result)
        {
            // Throws for a failure HRESULT and does nothing for success.
            Marshal.ThrowExceptionForHR(result);
        }
    }
}
