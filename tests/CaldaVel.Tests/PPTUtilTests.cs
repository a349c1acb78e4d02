/*
 * Checks how slide IDs are read out of cloud version IDs: the ID is the part before the version
 * suffix, and a bare slide ID counts only once the deck carries the PPTUnUpgraded tag.
 */
using CaldaVel.Utils;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

namespace CaldaVel.Tests
{
    // 页面版本：幻灯片上的版本号（云端 ID）与它所属的页面 ID
    public class PPTUtilTests
    {
        [Fact]
        public void SlideIdOfVersion_StripsVersionSuffix_AndKeepsUnupgradedIdOnlyWhenDocIsMarked()
        {
            Presentation pres = StartTests.Started.Value.Presentations.Add();
            Slide slide = pres.Slides.Add(1, PpSlideLayout.ppLayoutBlank);

            // "P12345678901S1V1a2b3" gives the 14-character "P12345678901S1", while a name like
            // "Slide1" is not a cloud slide.
            slide.Tags.Add(ConstUtil.SlideVersionIdKey, "P12345678901S1V1a2b3");
            Assert.Equal("P12345678901S1", PPTUtil.GetSlideIdByVerId(slide));
            Assert.Equal("P12345678901S1", PPTUtil.GetSlideIdByVerId("P12345678901S1V1a2b3"));
            Assert.True(PPTUtil.IsCXSlide("P12345678901S1V1a2b3"));
            Assert.False(PPTUtil.IsCXSlide("Slide1"));

            // 尚未升级的文稿：标签里只有 14 位的页面 ID
            slide.Tags.Add(ConstUtil.SlideVersionIdKey, "P12345678901S1");
            Assert.Equal("", PPTUtil.GetSlideIdByVerId(slide));
            pres.Tags.Add(ConstUtil.PPTUnUpgraded, "true");
            Assert.Equal("P12345678901S1", PPTUtil.GetSlideIdByVerId(slide));
            pres.Close();
        }
    }
}
