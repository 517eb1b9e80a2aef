/*
 * Checks ZalteVan's completion through the same composition the example uses: a name-offering
 * language service beside ZalteVan's provider, on a text view of Program.cs. Options are changed
 * with OptionsTests.Save, and Dispose saves the defaults again, so each test starts from the
 * defaults. The shared GlobalConfig collection keeps these tests from running alongside
 * OptionsTests, since both change the same global settings.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Example;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text;
using Moq;
using VsShellStub;
using Xunit;
using ZalteVan;
using ZalteVan.OptionsPackage;

namespace Tests
{
    /// <summary>
    /// Completion through ZalteVan's provider as MEF composes it, beside a language service that offers names.
    /// </summary>
    [Collection("GlobalConfig")]
    public class CompletionTests : IDisposable
    {
        public CompletionTests()
        {
            VsHost.LoadPackage<ZalteVanVSPackage>();
        }

        public void Dispose()
        {
            OptionsTests.Save();
        }

        private static IAsyncCompletionSource Source(params string[] names) => Program.Compose(names).GetOrCreate(Program.TextView("Program.cs"));

        private static CompletionItem[] Complete(params string[] names) => Complete(Source(names));

        private static CompletionItem[] Complete(IAsyncCompletionSource source)
        {
            return source.GetCompletionContextAsync(null, default, default, default, CancellationToken.None).Result.ItemList.ToArray();
        }

        [Fact]
        public void MultipleSpellingsGiveAnEntryForEachReadingOrOnlyTheFirst()
        {
            // 调 has the readings diao and tiao, so 调用 is offered as DiaoYong and TiaoYong; both
            // entries insert 调用 and sort by their own spelling.
            var items = Complete("调用").OrderBy(m => m.FilterText).ToList();
            Assert.Equal(new[] { "DiaoYong", "TiaoYong" }, items.Select(m => m.FilterText));
            Assert.All(items, m => Assert.Equal("调用", m.InsertText));
            Assert.All(items, m => Assert.Equal(m.FilterText, m.SortText));

            OptionsTests.Save(("EnableMultipleSpellings", false));
            Assert.Equal(new[] { "DiaoYong" }, Complete("调用").Select(m => m.FilterText));
        }

        [Fact]
        public void PreMatchTypeDecidesWhichNamesAreSpelled()
        {
            var names = new[] { "_私有字段", "a中文", "abc" };
            // Under the default 仅首字符 mode only _私有字段 is expected. a中文 needs 包含中文, and abc appears
            // only with 不检查, so names that ZalteVan does not spell are left out.
            Assert.Equal(new[] { "_私有字段" }, Complete(names).Select(m => m.InsertText));

            OptionsTests.Save(("PreMatchType", PreMatchType.包含中文));
            Assert.Equal(new[] { "_私有字段", "a中文" }, Complete(names).Select(m => m.InsertText).OrderBy(m => m, StringComparer.Ordinal));

            OptionsTests.Save(("PreMatchType", PreMatchType.不检查));
            Assert.Contains("abc", Complete(names).Select(m => m.InsertText));
        }

        /// <summary>
        /// A mocked source whose every context request returns the given task, letting a test hand
        /// in a result that has failed or been cancelled.
        /// </summary>
        private static IAsyncCompletionSource Other(Task<CompletionContext> context)
        {
            var source = new Mock<IAsyncCompletionSource>();
            source.Setup(m => m.GetCompletionContextAsync(It.IsAny<IAsyncCompletionSession>(), It.IsAny<CompletionTrigger>(), It.IsAny<SnapshotPoint>(), It.IsAny<SnapshotSpan>(), It.IsAny<CancellationToken>())).Returns(context);
            return source.Object;
        }

        [Fact]
        public void AFailedOrCancelledSourceLeavesTheItemsOfTheOthers()
        {
            var names = Other(Task.FromResult(new CompletionContext(ImmutableArray.Create(new CompletionItem("调用", Mock.Of<IAsyncCompletionSource>())))));
            var failed = Other(Task.FromException<CompletionContext>(new InvalidOperationException()));
            var cancelled = Other(Task.FromCanceled<CompletionContext>(new CancellationToken(true)));
            // The failing and cancelled sources sit on both sides of the working one, and only the
            // working source's spelled items are expected back.
            var items = Complete(new ZalteVanCompletionSource(new[] { failed, names, cancelled }));
            Assert.Equal(new[] { "DiaoYong", "TiaoYong" }, items.Select(m => m.FilterText).OrderBy(m => m));
        }

        [Fact]
        public void DisabledOrExcludedGivesNothing()
        {
            OptionsTests.Save(("IsEnable", false));
            Assert.Empty(Complete("调用"));

            // Save resets every option to its default first, so IsEnable is on again here and the
            // null comes only from .cs being excluded for Program.cs.
            OptionsTests.Save(("ExcludeExtensions", ".md;.cs"));
            Assert.Null(Source("调用"));
        }

        [Fact]
        public void DescriptionComesFromTheOriginalSourceOrFromTheItemItself()
        {
            var source = Source("调用");
            var item = Complete(source).First();
            Assert.Equal("the name 调用", source.GetDescriptionAsync(null, item, CancellationToken.None).Result);

            // An item whose source is not one of the wrapped ones is expected to be described by
            // its display text, a space and its suffix.
            var plain = new CompletionItem("abc", source, null, ImmutableArray<CompletionFilter>.Empty, "[Abc]");
            Assert.Equal("abc [Abc]", source.GetDescriptionAsync(null, plain, CancellationToken.None).Result);
        }
    }
}
