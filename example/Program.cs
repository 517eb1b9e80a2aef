// Does Visual Studio's part for ZalteVan, through the stand-in shell in stubs/: it loads the package, sets
// its options page, composes the MEF parts and asks ZalteVan's provider for completions. Moq builds the
// editor's text view, text buffer and document, since the editor cannot be had here.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using Moq;
using VsShellStub;
using VsZhTest;
using ZalteVan.OptionsPackage;

namespace Example
{
    public static class Program
    {
        private static int Main(string[] args)
        {
            var settings = args.TakeWhile(m => m.Contains("=")).ToArray();
            var rest = args.Skip(settings.Length).ToArray();
            if (rest.Length == 0)
            {
                Console.Error.WriteLine("Usage: Example [Name=Value ...] FILE [NAME ...]");
                return 1;
            }

            // 1. Visual Studio loads the package, which runs its InitializeAsync.
            VsHost.LoadPackage<ZalteVanVSPackage>();

            // 2. Tools > Options: each value goes through the property's TypeConverter, as the grid does; OK saves.
            var page = VsHost.OpenOptionPage(typeof(ZalteVanVSPackage));
            var properties = TypeDescriptor.GetProperties(page.AutomationObject);
            foreach (var setting in settings.Select(m => m.Split(new[] { '=' }, 2)))
            {
                var property = properties.Find(setting[0], true) ?? throw new ArgumentException($"No option named {setting[0]}");
                property.SetValue(page.AutomationObject, property.Converter.ConvertFromInvariantString(setting[1]));
            }
            VsHost.SaveOptionPage(page);

            // 3 and 4. The editor asks ZalteVan's provider for a source for a view of FILE.
            var names = rest.Length > 1 ? rest.Skip(1) : typeof(中文类名).GetMembers().Select(m => m.Name).Distinct();
            var source = Compose(names).GetOrCreate(TextView(rest[0]));
            if (source == null)
            {
                Console.WriteLine($"No completion source is given for {rest[0]}.");
                return 0;
            }
            var context = source.GetCompletionContextAsync(null, default, default, default, CancellationToken.None).GetAwaiter().GetResult();
            foreach (var item in context.ItemList.OrderBy(m => m.SortText, StringComparer.Ordinal))
            {
                var description = source.GetDescriptionAsync(null, item, CancellationToken.None).GetAwaiter().GetResult();
                Console.WriteLine($"{item.InsertText}\t{item.Suffix}\t{description}");
            }
            return 0;
        }

        /// <summary>Composes ZalteVan's MEF parts with a language service that offers the names, and returns ZalteVan's provider.</summary>
        public static IAsyncCompletionSourceProvider Compose(IEnumerable<string> names)
        {
            NameCompletionSourceProvider.Names = names.ToList();
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(ZalteVanVSPackage).Assembly), new TypeCatalog(typeof(NameCompletionSourceProvider)));
            return new CompositionContainer(catalog).GetExportedValues<IAsyncCompletionSourceProvider>()
                .Single(m => m.GetType().Assembly == typeof(ZalteVanVSPackage).Assembly);
        }

        /// <summary>A text view whose buffer holds the document of the file, as the editor keeps it.</summary>
        public static ITextView TextView(string file)
        {
            var document = Mock.Of<ITextDocument>(m => m.FilePath == Path.GetFullPath(file));
            var buffer = Mock.Of<ITextBuffer>(m => m.Properties == new PropertyCollection());
            buffer.Properties.AddProperty(typeof(ITextDocument), document);
            return Mock.Of<ITextView>(m => m.TextBuffer == buffer && m.Properties == new PropertyCollection());
        }
    }

    /// <summary>Stands in for a language service: it offers the names given to it as completion items.</summary>
    [Export(typeof(IAsyncCompletionSourceProvider))]
    [Name("Example names")]
    [ContentType("text")]
    public class NameCompletionSourceProvider : IAsyncCompletionSourceProvider, IAsyncCompletionSource
    {
        internal static IList<string> Names { get; set; }

        public IAsyncCompletionSource GetOrCreate(ITextView textView) => this;

        public Task<CompletionContext> GetCompletionContextAsync(IAsyncCompletionSession session, CompletionTrigger trigger, SnapshotPoint triggerLocation, SnapshotSpan applicableToSpan, CancellationToken token)
            => Task.FromResult(new CompletionContext(Names.Select(m => new CompletionItem(m, this)).ToImmutableArray()));

        public Task<object> GetDescriptionAsync(IAsyncCompletionSession session, CompletionItem item, CancellationToken token)
            => Task.FromResult<object>($"the name {item.DisplayText}");

        public CompletionStartData InitializeCompletion(CompletionTrigger trigger, SnapshotPoint triggerLocation, CancellationToken token)
            => CompletionStartData.DoesNotParticipateInCompletion;
    }
}
