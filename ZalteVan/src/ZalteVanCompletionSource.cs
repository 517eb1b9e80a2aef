/*
 * Adds alternative completion items to whatever completion session other sources start.
 * GetCompletionContextAsync asks every other completion source for its items, runs each item's
 * display text through ChineseWordParseProvider, and wraps each resulting word in a new item whose
 * filter and sort text is that word. CreateCompletionItem stores the source item on the new item,
 * keyed by this instance. GetDescriptionAsync uses that stored item to defer to the original
 * source's description.
 */
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text;
using ZalteVan.PinyinUtils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZalteVan
{
    internal class ZalteVanCompletionSource : IAsyncCompletionSource
    {
        /// <summary>
        /// Async-flow-local flag set while the other sources are queried; if one of them calls back
        /// into this method on the same flow, the nested call returns an empty context instead of
        /// recursing.
        /// </summary>
        private static readonly AsyncLocal<bool> s_getCompletionContextRecursionTag = new AsyncLocal<bool>();
        private readonly IEnumerable<IAsyncCompletionSource> _otherAsyncCompletionSources;
     
        public ZalteVanCompletionSource(IEnumerable<IAsyncCompletionSource> otherAsyncCompletionSources)
        {
            _otherAsyncCompletionSources = otherAsyncCompletionSources ?? throw new ArgumentNullException(nameof(otherAsyncCompletionSources));
        }

        public async Task<CompletionContext> GetCompletionContextAsync(IAsyncCompletionSession session, CompletionTrigger trigger, SnapshotPoint triggerLocation, SnapshotSpan applicableToSpan, CancellationToken token)
        {
            // Re-entrant call from inside the fan-out below.
            if (s_getCompletionContextRecursionTag.Value)
            {
                return CompletionContext.Empty;
            }

            if (GlobalConfig.OptionPage == null || !GlobalConfig.OptionPage.IsEnable)
            {
                // 没开启Ctrl+l之后，不再自动匹配中文
                return CompletionContext.Empty;
            }

            try
            {
                s_getCompletionContextRecursionTag.Value = true;

                // All other sources start at once; ToArray makes each task start exactly once, so
                // the later Where over the same tasks does not call the sources again.
                var tasks = _otherAsyncCompletionSources.Select(m => m.GetCompletionContextAsync(session, trigger, triggerLocation, applicableToSpan, token)).ToArray();
                try
                {
                    await Task.WhenAll(tasks);
                }
                catch (Exception)
                {
                    // A source that failed or was cancelled is left out below; the others still count.
                }
                // Failures were swallowed above, so a cancelled request is surfaced here rather
                // than returning partial results.
                token.ThrowIfCancellationRequested();

                Func<string, bool> shouldProcessCheckDelegate = StringPreMatchUtil.GetPreCheckPredicate();

                // Only completed tasks have a Result to read; a null context or null ItemList
                // counts as no items.
                var originCompletionItems = tasks.Where(m => m.Status == TaskStatus.RanToCompletion)
                    .SelectMany(m => m.Result?.ItemList?.AsEnumerable() ?? Array.Empty<CompletionItem>());

                // ForAll runs the body on several threads, so a thread-safe bag collects results;
                // the order of the returned items is not defined.
                var itemsBuilder = new ConcurrentBag<CompletionItem>();
                originCompletionItems.AsParallel().WithCancellation(token)
                    .ForAll(originCompletionItem =>
                     {
                         var spelling = originCompletionItem.DisplayText;
                         // Items the pre-check predicate rejects are skipped before any parsing.
                         if (!shouldProcessCheckDelegate(spelling)) return;
                         
                         // A new parser per item, so no parser instance is shared between parallel
                         // workers.
                         var parser = new ChineseWordParseProvider();
                         var pinyinNodes = parser.ParsePinYin(spelling);
                         var words = parser.GetWords(pinyinNodes);
                         // No words from the parser means no extra item for this entry.
                         if (words.Count == 0)
                         {
                             return;
                         }

                         // With the option off only the first word is used; with it on, one
                         // wrapped item is added per word.
                         if (GlobalConfig.OptionPage.EnableMultipleSpellings)
                         {
                             foreach (var word in words)
                             {
                                 itemsBuilder.Add(CreateCompletionItem(originCompletionItem, word));
                             }
                         }
                         else
                         {
                             itemsBuilder.Add(CreateCompletionItem(originCompletionItem, words[0]));
                         }
                     });

                return new CompletionContext(itemsBuilder.ToImmutableArray());
            }
            finally
            {
                s_getCompletionContextRecursionTag.Value = false;
            }
        }

        public Task<object> GetDescriptionAsync(IAsyncCompletionSession session, CompletionItem item, CancellationToken token)
        {
            // Only items built by CreateCompletionItem carry this key; any other item falls
            // through to the plain text description.
            if (item.Properties.TryGetProperty<CompletionItem>(this, out var originCompletionItem))
            {
                var originSource = originCompletionItem.Source;
                if (originSource != null)
                {
                    return originSource.GetDescriptionAsync(session, originCompletionItem, token);
                }
            }

            return Task.FromResult<object>(item.InsertText + " " + item.Suffix);
        }

        public CompletionStartData InitializeCompletion(CompletionTrigger trigger, SnapshotPoint triggerLocation, CancellationToken token)
        {
            // This source never starts a session; it only contributes when another source does.
            return CompletionStartData.DoesNotParticipateInCompletion;
        }

        private CompletionItem CreateCompletionItem(CompletionItem originCompletionItem, string spelling)
        {
            // The label is the source's insert text with suffix "[word] ->"; committing inserts
            // the source's display text, while filtering and sorting use the word. So a session
            // filtered by the word still commits the original identifier.
            var msdn5CompletionItem = new CompletionItem(originCompletionItem.InsertText, this, originCompletionItem.Icon, GlobalConfig.ChineseFilters,
                        $"[{spelling}] ->", originCompletionItem.DisplayText, spelling, spelling, originCompletionItem.AttributeIcons);

            // Keyed by this instance so GetDescriptionAsync can find the source item again.
            msdn5CompletionItem.Properties.AddProperty(this, originCompletionItem);
            return msdn5CompletionItem;
        }
    }
}
