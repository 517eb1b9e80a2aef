/*
 * Connects a Visual Studio dialog page to an Options<T> instance, which serves as the page's
 * automation object and loads or saves itself when the dialog asks.
 */
using Microsoft.VisualStudio.Shell;

namespace ZalteVan.OptionsPackage
{
    /// <summary>
    /// Handles the option page.
    /// </summary>
    internal class OptionPage<T> : DialogPage where T : Options<T>, new() 
    {
        private readonly Options<T> _options;

        public override object AutomationObject => _options;

        public OptionPage()
        {
            // Blocks the constructor until the asynchronous factory returns the options instance.
            _options = ThreadHelper.JoinableTaskFactory.Run(Options<T>.CreateAsync);
        }

        public override void LoadSettingsFromStorage()
        {
            _options.Load();
        }

        public override void SaveSettingsToStorage()
        {
            _options.Save();
        }
    }
}
