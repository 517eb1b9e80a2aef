/*
 * Checks the package start and the options page through the VsHost shell, and supplies Save, which
 * CompletionTests also uses. Each test loads the package in its constructor and saves the defaults
 * in Dispose, so the options and dictionaries a test changes do not reach the next test. The
 * dictionary tests write temporary files and point the custom dictionary at them, with the
 * built-in dictionary turned off.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using VsShellStub;
using Xunit;
using ZalteVan;
using ZalteVan.OptionsPackage;

namespace Tests
{
    /// <summary>
    /// The package start and the options page, through the stand-in shell. Each test starts from a loaded
    /// package and leaves the default options saved.
    /// </summary>
    [Collection("GlobalConfig")]
    public class OptionsTests : IDisposable
    {
        public OptionsTests()
        {
            VsHost.LoadPackage<ZalteVanVSPackage>();
        }

        public void Dispose()
        {
            Save();
        }

        /// <summary>
        /// Opens the options page as the host does, sets the defaults and then the given values on its
        /// AutomationObject, in order, and saves it.
        /// </summary>
        internal static void Save(params (string Name, object Value)[] values)
        {
            var page = VsHost.OpenOptionPage(typeof(ZalteVanVSPackage));
            var defaults = new OptionPageGrid();
            var properties = TypeDescriptor.GetProperties(page.AutomationObject);
            // Every writable property is first copied from a fresh OptionPageGrid, so each call
            // saves exactly the defaults plus the given values.
            foreach (PropertyDescriptor property in properties)
            {
                if (!property.IsReadOnly)
                    property.SetValue(page.AutomationObject, property.GetValue(defaults));
            }
            // Values are set as given, without the TypeConverter the example uses. Pairs apply in
            // order, and an unknown name finds no descriptor, so the call throws.
            foreach (var (name, value) in values)
                properties[name].SetValue(page.AutomationObject, value);
            VsHost.SaveOptionPage(page);
        }

        private static string WriteDictionary(string text)
        {
            // The caller deletes the returned file; its contents have already been read by the
            // time Save returns.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            SaveCustomDictionary(path);
            return path;
        }

        private static void SaveCustomDictionary(string path)
        {
            Save(("EnableBuiltInPinyinDic", false), ("CustomDictionaryPath", path), ("CustomDictionarySplitString", " "));
        }

        [Fact]
        public void PackageStartLoadsTheDefaultsAndTheBuiltInDictionary()
        {
            var options = GlobalConfig.OptionPage;
            Assert.True(options.IsEnable);
            Assert.Equal('C', options.AccessKey);
            Assert.True(options.EnableMultipleSpellings);
            Assert.Equal(PreMatchType.仅首字符, options.PreMatchType);
            Assert.True(options.EnableBuiltInPinyinDic);
            Assert.Equal(new[] { "diao", "tiao" }, GlobalConfig.ChineseWordCaches["调"]);
            Assert.Equal("C", GlobalConfig.ChineseFilters[0].AccessKey);
        }

        [Fact]
        public void SavedPageReachesGlobalConfigAndIsReadBackIgnoringAnInvalidKey()
        {
            // AccessKey is set to K and then to _, and K is expected to remain, so the underscore
            // is refused rather than replacing the key.
            Save(("AccessKey", 'K'), ("AccessKey", '_'), ("PreMatchType", PreMatchType.包含中文), ("EnableMultipleSpellings", false));

            Assert.Equal('K', GlobalConfig.OptionPage.AccessKey);
            Assert.Equal(PreMatchType.包含中文, GlobalConfig.OptionPage.PreMatchType);
            Assert.False(GlobalConfig.OptionPage.EnableMultipleSpellings);
            Assert.Equal("K", GlobalConfig.ChineseFilters[0].AccessKey);

            // Reopening creates a new page object, which reads the saved values back from the
            // store.
            var reopened = (OptionPageGrid)VsHost.OpenOptionPage(typeof(ZalteVanVSPackage)).AutomationObject;
            Assert.NotSame(GlobalConfig.OptionPage, reopened);
            Assert.Equal('K', reopened.AccessKey);
            Assert.Equal(PreMatchType.包含中文, reopened.PreMatchType);
            Assert.False(reopened.EnableMultipleSpellings);
        }

        [Fact]
        public void CustomDictionaryReplacesTheBuiltInOneUntilItsFileIsMissingOrUnreadable()
        {
            var path = WriteDictionary("你 ni\n");
            Assert.Equal(new[] { "你" }, GlobalConfig.ChineseWordCaches.Keys);
            Assert.Equal(new[] { "ni" }, GlobalConfig.ChineseWordCaches["你"]);

            // Another program holding the file open for reads only still lets it be read.
            using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                SaveCustomDictionary(path);
            // The file opened for reading by another handle still serves as the custom dictionary,
            // so only 你 is present.
            Assert.Equal(new[] { "你" }, GlobalConfig.ChineseWordCaches.Keys);

            File.Delete(path);
            // With the file gone, the built-in dictionary comes back, which the presence of 调
            // shows.
            SaveCustomDictionary(path);
            Assert.True(GlobalConfig.ChineseWordCaches.ContainsKey("调"));

            // A file that cannot be read at all gives way to the built-in dictionary too.
            path = WriteDictionary("你 ni\n");
            using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                SaveCustomDictionary(path);
            Assert.True(GlobalConfig.ChineseWordCaches.ContainsKey("调"));
            File.Delete(path);
        }

        [Fact]
        public void DictionaryLinesSplitOnEitherLineEndAndKeepRepeatedKeysInOrder()
        {
            // Worked case: both line ends split lines, and the run of spaces in 调   tiao yields
            // tiao. Blank lines and 单, which has no reading, give no key. 长 keeps only its first
            // reading, chang, and the two 调 lines join as diao then tiao.
            File.Delete(WriteDictionary("调 diao\r\n调   tiao\n\n\r\n单\n长 chang zhang\n"));
            var words = GlobalConfig.ChineseWordCaches;
            Assert.Equal(new[] { "调", "长" }, words.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(new[] { "diao", "tiao" }, words["调"]);
            Assert.Equal(new[] { "chang" }, words["长"]);
        }
    }
}
