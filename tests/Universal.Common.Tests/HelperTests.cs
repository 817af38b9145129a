/*
 * Tests shared helpers: the polyscreen layout table with its lookups and Russian captions, small
 * frame and value utilities, and XML round trips. The round trips run between the driver's and the
 * common PolyscreenSettings, and through SerializableDictionary. The layout test walks every
 * static descriptor. It checks that the first FrameCount units of each lie inside the SquarerX by
 * SquarerY grid and that their areas add up to the grid's area.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Universal.BaseTypes.Common;
using Universal.Common.Base;
using Universal.Common.Polyscreen;
using Xunit;

namespace Universal.Common.Tests
{
    public class HelperTests
    {
        [Fact]
        public void LayoutsAreFoundByNameAndFillTheirGrids()
        {
            var doc = new XmlDocument();
            // GetPolyScreenTypeByNode reads the element's Type attribute, and the index it returns
            // selects the nine-frame descriptor.
            doc.LoadXml("<Polyscreen Type=\"PolyScreen9Camers\" />");
            var nine = PolyScreenBase.GetPolyScreenDescriptorByIndex(PolyScreenBase.GetPolyScreenTypeByNode(doc.DocumentElement));

            Assert.Equal(9, nine.FrameCount);
            Assert.Equal("9 камер", PolyScreenBase.GetFullName(0, nine));
            Assert.Equal(16, PolyScreenBase.GetPolyScreenDescriptorByIndex(PolyScreenBase.PolyScreen16CamersIndex).FrameCount);
            // An unknown name and an index one past the end of the table both fall back to the
            // 16-frame layout.
            Assert.Equal(16, PolyScreenBase.GetPolyScreenDescriptorByName("no such layout").FrameCount);
            Assert.Equal(16, PolyScreenBase.GetPolyScreenDescriptorByIndex(PolyScreenBase.TotalPolyScreenDescriptorCount).FrameCount);
            foreach (var layout in PolyScreenBase.StaticPolyScreenDescriptors)
            {
                var units = layout.Units.Take(layout.FrameCount).ToList();
                Assert.Equal(layout.FrameCount, units.Count);
                // Each unit needs a positive width and height and must lie inside the grid. The
                // layout's name is the failure message.
                Assert.All(units, u => Assert.True(0 <= u.L && u.L < u.R && u.R <= layout.SquarerX && 0 <= u.T && u.T < u.B && u.B <= layout.SquarerY, layout.Name));
                // The units' areas must add up to the grid's area. For instance, nine 1 by 1 units
                // in a 3 by 3 grid give 9.
                Assert.Equal(layout.SquarerX * layout.SquarerY, units.Sum(u => (u.R - u.L) * (u.B - u.T)));
            }
        }

        [Fact]
        public void CountsAgreeWithTheirNoun()
        {
            // Only FrameCount matters for the caption, so a bare descriptor is enough.
            string Name(int count) => PolyScreenBase.GetFullName(0, new PolyScreenBase.PolyScreenDescriptor { FrameCount = count });
            // The noun form follows the count: 1 takes the singular, 4 and 22 share one plural
            // form, and 13 takes the same form as 9.
            Assert.Equal("1 камера", Name(1));
            Assert.Equal("4 камеры", Name(4));
            Assert.Equal("13 камер", Name(13));
            Assert.Equal("22 камеры", Name(22));
        }

        [Fact]
        public void FrameAndValueHelpers()
        {
            Assert.True(CommonHelper.IsH264IDRframe(new byte[] { 0, 0, 0, 1, 0x65, 0x88 }));
            // A leading byte of 7 still passes, so the check does not require the first byte to be
            // zero. A four-byte buffer is rejected.
            Assert.True(CommonHelper.IsH264IDRframe(new byte[] { 7, 0, 0, 1, 0x25, 0x88 }));
            Assert.False(CommonHelper.IsH264IDRframe(new byte[] { 0, 0, 0, 1, 0x41, 0x9a }));
            Assert.False(CommonHelper.IsH264IDRframe(new byte[] { 0, 0, 1, 0x65 }));
            // BoundValue clamps into the range from min to max, so 9 becomes 5 and -3 becomes 1.
            Assert.Equal(5, CommonHelper.BoundValue(9, 1, 5));
            Assert.Equal(1, CommonHelper.BoundValue(-3, 1, 5));
            // A difference of exactly 10 in either dimension does not exceed a limit of 10, but 11
            // in height does.
            Assert.False(CommonHelper.SizeDiffMore(new Size(100, 100), new Size(110, 90), 10));
            Assert.True(CommonHelper.SizeDiffMore(new Size(100, 100), new Size(100, 111), 10));
            // CryptData gives the same output for the same input, and this test pins that output
            // for a fixed string.
            Assert.Equal("XrY7u+Ae7tCTyyK7j1rNww==", CommonHelper.CryptData("hello world"));
        }

        [Fact]
        public void SettingsWrittenByTheDriverAndLayoutFilesReadBack()
        {
            var text = new StringWriter();
            // Settings written with the driver's type are read with the common type and then
            // written back, so both classes must agree on element names.
            new XmlSerializer(typeof(IntellectModels.ConfigModels.PolyscreenSettings))
                .Serialize(text, new IntellectModels.ConfigModels.PolyscreenSettings { AutoArrangeMaxNumX = 3, StayOnTop = false });
            var settings = (PolyscreenSettings)new XmlSerializer(typeof(PolyscreenSettings)).Deserialize(new StringReader(text.ToString()));
            Assert.Equal(3, settings.AutoArrangeMaxNumX);
            Assert.False(settings.StayOnTop);
            var saved = new StringWriter();
            new XmlSerializer(typeof(PolyscreenSettings)).Serialize(saved, settings);
            Assert.Equal(3, ((IntellectModels.ConfigModels.PolyscreenSettings)new XmlSerializer(typeof(IntellectModels.ConfigModels.PolyscreenSettings))
                .Deserialize(new StringReader(saved.ToString()))).AutoArrangeMaxNumX);

            // XmlSerializer cannot handle IDictionary types, so layout cells go through
            // SerializableDictionary and must come back with their values.
            var cells = new SerializableDictionary<string, RectInfo> { ["1_127.0.0.1"] = new RectInfo { Left = 5, Width = 320 } };
            var file = new StringWriter();
            new XmlSerializer(cells.GetType()).Serialize(file, cells);
            var read = (SerializableDictionary<string, RectInfo>)new XmlSerializer(cells.GetType()).Deserialize(new StringReader(file.ToString()));
            Assert.Equal(320, read["1_127.0.0.1"].Width);
        }
    }
}
