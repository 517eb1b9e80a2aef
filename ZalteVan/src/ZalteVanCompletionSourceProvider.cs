/*
 * MEF-exported completion source provider for text content. For each text view, it wraps the
 * sources that every other imported provider gives for that view in one ZalteVanCompletionSource.
 * The wrapper is built on the first request for a view and then kept in the view's properties.
 * Views whose file extension is excluded by the options get no source.
 */
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

namespace ZalteVan
{
    /// <summary>
    /// 编辑器通过MEF找到本提供者，为每个视图创建一个 ZalteVanCompletionSource，其条目取自其他提供者的来源
    /// </summary>
    [Export(typeof(IAsyncCompletionSourceProvider))]
    [Name("ZalteVan completion source provider")]
    [ContentType("text")]
    internal class ZalteVanCompletionSourceProvider : IAsyncCompletionSourceProvider
    {
        /// <summary>
        /// MEF fills this with every exported provider of the contract, including this class's own
        /// export; each Lazy value is created when GetOrCreate first reads it.
        /// </summary>
        [ImportMany]
        internal IEnumerable<Lazy<IAsyncCompletionSourceProvider>> CompletionSourceProviders { get; set; }

        public IAsyncCompletionSource GetOrCreate(ITextView textView)
        {
            // Checked on every call, before the cached source is looked up, so changing the
            // excluded types also affects views that already have a source.
            if (IsExcluded(textView))
            {
                return null;
            }

            // 排除自身；经由其他提供者形成的循环由来源的递归标记处理
            return textView.Properties.GetOrCreateSingletonProperty(() => new ZalteVanCompletionSource(
                CompletionSourceProviders.Select(m => m.Value).Where(m => m != this)
                    .Select(m => m.GetOrCreate(textView)).Where(m => m != null).ToList()));
        }

        /// <summary>
        /// 文档的扩展名在“排除的文件类型”内（以 ";" 分隔）时不提供来源；插件尚未加载时不排除
        /// </summary>
        private static bool IsExcluded(ITextView textView)
        {
            var excludeExtensions = GlobalConfig.OptionPage?.ExcludeExtensions;
            if (string.IsNullOrEmpty(excludeExtensions) || !textView.TextBuffer.Properties.TryGetProperty(typeof(ITextDocument), out ITextDocument document))
            {
                return false;
            }

            var extension = Path.GetExtension(document.FilePath);
            // Path.GetExtension keeps the dot, so for Program.cs the list ".md; .CS" matches after
            // trimming and ignoring case, while an entry written as cs does not.
            return excludeExtensions.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(m => m.Trim().Equals(extension, StringComparison.OrdinalIgnoreCase));
        }
    }
}
