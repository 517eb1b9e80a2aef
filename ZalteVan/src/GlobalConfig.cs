/*
 * Holds shared state for a completion feature: the options page, the completion filter shown in
 * the list, and a cache that maps keys to lists of words read from a dictionary file.
 * LoadFromOptionsAsync needs OptionPage to be set first. It rebuilds the filter from the
 * configured access key, then fills ChineseWordCaches from a custom dictionary when the options
 * select one, or otherwise from the built-in file. LoadFileAsync reads the text and GetDictionarys
 * parses it.
 */
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace ZalteVan
{
    class GlobalConfig
    {
        public static void Loger(string log)
        {
            System.Diagnostics.Debug.WriteLine(log);
        }

        public static OptionsPackage.OptionPageGrid OptionPage { get; set; }

        internal static ImmutableArray<CompletionFilter> ChineseFilters { get; set; } = ImmutableArray.Create(new CompletionFilter("中", "zh", new Microsoft.VisualStudio.Text.Adornments.ImageElement(new Microsoft.VisualStudio.Core.Imaging.ImageId(Microsoft.VisualStudio.Imaging.KnownImageIds.ImageCatalogGuid, Microsoft.VisualStudio.Imaging.KnownImageIds.SpellCheck))));

        /// <summary>
        /// Recomputed on every access as Resources/PinyinDic.dic inside the folder of the executing
        /// assembly.
        /// </summary>
        private static string DefaultPinyinDicPath { get => System.IO.Path.Combine(System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources/"), "PinyinDic.dic"); }

        public static async Task<string> LoadFileAsync(string path)
        {
            Loger($"开始读取文件:{path}");
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                // FileShare.ReadWrite lets the read succeed while another process has the file
                // open for writing; text is decoded as UTF-8.
                using (StreamReader reader = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), System.Text.Encoding.UTF8))
                {
                    string val = await reader.ReadToEndAsync();

                    sw.Stop();
                    Loger($"读取文件成功:{path} - 耗时:{sw.Elapsed}");

                    return val;
                }
            }
            catch (Exception e)
            {
                Loger($"读取文件失败:{path} - {e}");
            }
            // Any open or read failure is logged and yields null, which GetDictionarys turns into an
            // empty cache; for a custom dictionary LoadFromOptionsAsync falls back to the built-in one.
            return null;
        }

        /// <summary>
        /// Each load assigns a freshly built dictionary instead of editing the current one.
        /// </summary>
        internal static ConcurrentDictionary<string, List<string>> ChineseWordCaches { get; set; }
        public async static Task LoadFromOptionsAsync()
        {
            // The default key is the character 中. A letter or digit access key replaces it, so 'p'
            // gives "p", while punctuation or whitespace keeps the default.
            string filter = "\u4e2d";
            if (char.IsLetterOrDigit(GlobalConfig.OptionPage.AccessKey))
            {
                filter = $"{GlobalConfig.OptionPage.AccessKey}";
            }
            // The case-insensitive comparison means the existing filter array is kept unless the
            // text differs.
            if (!ChineseFilters[0].DisplayText.Equals(filter, StringComparison.OrdinalIgnoreCase))
            {
                GlobalConfig.ChineseFilters = ImmutableArray.Create(new CompletionFilter("中", filter, new Microsoft.VisualStudio.Text.Adornments.ImageElement(new Microsoft.VisualStudio.Core.Imaging.ImageId(Microsoft.VisualStudio.Imaging.KnownImageIds.ImageCatalogGuid, Microsoft.VisualStudio.Imaging.KnownImageIds.SpellCheck))));
            }

            if (UseCustomDictionaryCheck())
            {
                try
                {
                    if (File.Exists(GlobalConfig.OptionPage.CustomDictionaryPath))
                    {
                        // A null read becomes an IOException so the catch below logs it and
                        // control falls through to the built-in dictionary; on success the return
                        // skips that fallback.
                        ChineseWordCaches = GetDictionarys(await GlobalConfig.LoadFileAsync(GlobalConfig.OptionPage.CustomDictionaryPath) ?? throw new IOException($"读取文件失败:{GlobalConfig.OptionPage.CustomDictionaryPath}"), rowSplitString: GlobalConfig.OptionPage.CustomDictionarySplitString);
                        return;
                    }
                    else
                    {
                        Loger($"自定义词库读取失败，因为文件路径为空 - {GlobalConfig.OptionPage.CustomDictionaryPath}");
                    }
                }
                catch (Exception e)
                {
                    Loger($"读取自定义词库失败 - {e}");
                }
            }

            ChineseWordCaches = GetDictionarys(await GlobalConfig.LoadFileAsync(GlobalConfig.DefaultPinyinDicPath));
        }

        private static ConcurrentDictionary<string, List<string>> GetDictionarys(string val, string lineSplitString = "\n", string rowSplitString = "\t")
        {
            ConcurrentDictionary<string, List<string>> wordCaches = new ConcurrentDictionary<string, List<string>>();
            if (!string.IsNullOrEmpty(val))
            {
                // "\r\n" is listed first so Windows line endings split cleanly instead of leaving
                // a trailing '\r'; empty lines are dropped.
                foreach (string word in val.Split(new string[] { "\r\n", lineSplitString }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] item = word.Split(new string[] { rowSplitString }, StringSplitOptions.RemoveEmptyEntries);

                    // Lines with fewer than two fields are skipped and extra fields are ignored.
                    // For example, "ni\t你" and "ni\t尼" both land under key "ni" as ["你", "尼"].
                    if (item.Length > 1)
                    {
                        wordCaches.GetOrAdd(item[0], key =>
                        {
                            return new List<string>();
                        }).Add(item[1]);
                    }
                }
            }
            return wordCaches;
        }

        private static bool UseCustomDictionaryCheck()
        {
            // The custom file is used only when the built-in dictionary is disabled and both the
            // path and the column separator are non-empty.
            return !GlobalConfig.OptionPage.EnableBuiltInPinyinDic && !string.IsNullOrEmpty(GlobalConfig.OptionPage.CustomDictionaryPath) && !string.IsNullOrEmpty(GlobalConfig.OptionPage.CustomDictionarySplitString);
        }
    }
}
