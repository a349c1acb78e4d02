/*
 * Builds two archives in a fresh temporary directory and checks ZipUtil.UnZip against both. A
 * nested entry must extract under the target and return true. An entry starting with ../ must make
 * it return false without writing the file into the target's parent.
 */
using System.IO;
using CaldaVel.Utils;
using Ionic.Zip;
using Xunit;

namespace CaldaVel.Tests
{
    // 版本更新下载的安装包由 ZipUtil.UnZip 解压
    public class ZipUtilTests
    {
        [Fact]
        public void UnZip_ExtractsPackage_AndRefusesEntryOutsideTarget()
        {
            // A random folder name keeps runs from sharing files.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            var good = Path.Combine(dir, "good.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("CaldaVel/setup.txt", "v2");
                zip.Save(good);
            }
            var bad = Path.Combine(dir, "bad.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("../escape.txt", "x");
                zip.Save(bad);
            }

            var target = Path.Combine(dir, "out");
            Assert.True(ZipUtil.UnZip(good, target));
            Assert.Equal("v2", File.ReadAllText(Path.Combine(target, "CaldaVel", "setup.txt")));

            Assert.False(ZipUtil.UnZip(bad, target));
            // The escaping entry would land directly in dir, one level above out.
            Assert.False(File.Exists(Path.Combine(dir, "escape.txt")));
        }
    }
}
