using System;
using Xunit;

namespace ExportArchive.Tests
{
    // The file and frame header checks that ArchiveWriter.WriteFrame runs on every packet; they touch
    // no native library, so they run here although the x86 assembly's writers are Windows only.
    public unsafe class HeaderTests
    {
        /// <summary>
        /// The magic values as the checks compare them at offset 0. Each theory swaps them to build
        /// a wrong-magic case.
        /// </summary>
        private const int HIK = 1212894537;
        private const int VN = 1447969878;

        /// <summary>
        /// Builds a zeroed buffer with the magic at offset 0 and each field written as four
        /// BitConverter bytes at its offset.
        /// </summary>
        private static byte[] Header(int magic, int size, params (int offset, int value)[] fields)
        {
            byte[] data = new byte[size];
            BitConverter.GetBytes(magic).CopyTo(data, 0);
            foreach (var (offset, value) in fields)
                BitConverter.GetBytes(value).CopyTo(data, offset);
            return data;
        }

        [Fact]
        public void HikHeaderGivesCameraKindAndCodecs()
        {
            byte[] data = Header(HIK, 40, (8, 0x2001), (12, 16000), (16, 0x100));
            // The assert expects this byte to come back as ipCamera true.
            data[7] = 1;
            bool ipCamera = false;
            int rate;
            uint audio, video;
            fixed (byte* p = data)
                Assert.True(Module1.HIK_ValidHeader((sbyte*)p, data.Length, &ipCamera, &rate, &audio, &video));
            Assert.Equal((true, 16000, 0x2001u, 0x100u), (ipCamera, rate, audio, video));
        }

        [Theory]
        [InlineData(HIK, 39)]
        [InlineData(VN, 40)]
        public void HikHeaderShortOrWrongIsRefusedAndOutputsKept(int magic, int size)
        {
            // 39 bytes is one short of the 40-byte header. The other case has a full length but
            // the wrong magic.
            byte[] data = Header(magic, size, (12, 16000));
            bool ipCamera = false;
            int rate = -1;
            uint audio = 7, video = 7;
            fixed (byte* p = data)
                Assert.False(Module1.HIK_ValidHeader((sbyte*)p, data.Length, &ipCamera, &rate, &audio, &video));
            // The sentinels -1 and 7 must survive, because a refused header writes none of its
            // outputs.
            Assert.Equal((-1, 7u, 7u), (rate, audio, video));
        }

        [Fact]
        public void VnHeaderGivesFrameSizeRateAndCodecs()
        {
            // Width and height sit side by side at 24 and 26, so a 32-bit read of either shows.
            byte[] data = Header(VN, 40, (4, 0x34363248), (12, 25), (24, 704), (26, 576), (28, 0x11), (36, 8000));
            int rate, frameRate;
            uint audio, video, width, height;
            fixed (byte* p = data)
                Assert.True(Module1.VN_ValidHeader((sbyte*)p, data.Length, &rate, &audio, &video, &width, &height, &frameRate));
            // The frame rate is read from offset 12 and the audio rate from offset 36.
            Assert.Equal((8000, 0x11u, 0x34363248u, 704u, 576u, 25), (rate, audio, video, width, height, frameRate));
        }

        [Theory]
        [InlineData(VN, 39)]
        [InlineData(HIK, 40)]
        public void VnHeaderShortOrWrongIsRefusedAndOutputsKept(int magic, int size)
        {
            byte[] data = Header(magic, size, (12, 25));
            int rate = -1, frameRate = -1;
            uint audio = 7, video = 7, width = 7, height = 7;
            fixed (byte* p = data)
                Assert.False(Module1.VN_ValidHeader((sbyte*)p, data.Length, &rate, &audio, &video, &width, &height, &frameRate));
            Assert.Equal((-1, 7u, 7u, 7u, 7u, -1), (rate, audio, video, width, height, frameRate));
        }

        [Theory]
        [InlineData(0UL, 20000000UL)]       // no interval: 120 sixtieths of a second
        [InlineData(10000UL, 30000000UL)]   // milliseconds: 3000 ticks
        public void FrameTimeIsReadFromTheFieldTheIntervalChooses(ulong interval, ulong expected)
        {
            // Both time fields are set, so each case shows which one is read. 120 sixtieths of a
            // second is 2 s, or 20,000,000 units of 100 ns; 3000 ms is 30,000,000.
            byte[] frame = Header(0, 16, (4, 3000), (8, 120));
            fixed (byte* p = frame)
                Assert.Equal(expected, Module1.FrameTimeTo100ns(interval, (HIK_FRAME_HEADER*)p));
        }
    }
}
