using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Task = System.Threading.Tasks.Task;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Settings;
using Microsoft.VisualStudio.Text.Editor;

using ZalteVan.Help;

namespace ZalteVan.OptionsPackage
{
    /// <summary>
    /// This is a container for the Tools &gt; Options page types. Its constructor does nothing.
    /// </summary>
    internal sealed class OptionPages
    {
        public OptionPages()
        {
        }

        /// <summary>
        /// VsPackage Options中的常规设置
        /// </summary>
        public sealed class General : OptionPage<OptionPageGrid>
        {
            /// <summary>
            /// 当您在Tool-Options設定值时觸發此方法
            /// </summary>
            
            public async override void SaveSettingsToStorage()
            {
                // Order matters here. The base call persists the grid values first, then
                // GlobalConfig takes the singleton instance, and only then are the derived
                // settings reloaded, so they read what was just saved.
                base.SaveSettingsToStorage();
                GlobalConfig.OptionPage = Options<OptionPageGrid>.Instance;
                await GlobalConfig.LoadFromOptionsAsync();
            }
        }
    }

    /// <summary>
    /// AllowsBackgroundLoading together with the BackgroundLoad flags lets these auto-load contexts
    /// load the package without blocking the UI thread. InitializeAsync must therefore not assume
    /// it starts on the main thread.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [ProvideOptionPage(typeof(OptionPages.General), "Msdn5中文助手", "常规", 0, 0, true)]
    [ProvideAutoLoad("{ADFC4E66-0397-11D1-9F4E-00A0C911004F}", PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad("{93694FA0-0397-11D1-9F4E-00A0C911004F}", PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad("{ADFC4E64-0397-11D1-9F4E-00A0C911004F}", PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad("f1536ef8-92ec-443c-9ed7-fdadf150da82", PackageAutoLoadFlags.BackgroundLoad)]
    [Guid(ZalteVanVSPackage.PackageGuidString)]
    public sealed class ZalteVanVSPackage : AsyncPackage
    {
        /// <summary>
        /// ZalteVanVSPackage GUID string.
        /// </summary>
        public const string PackageGuidString = "58e5c35c-7441-42f6-af65-09f9c3c78c92";

        /// <summary>
        /// Initializes a new instance of the <see cref="ZalteVanVSPackage"/> class.
        /// </summary>
        public ZalteVanVSPackage()
        {
            // Inside this method you can place any initialization code that does not require
            // any Visual Studio service because at this point the package object is created but
            // not sited yet inside Visual Studio environment. The place to do all the other
            // initialization is the Initialize method.
        }

        /// <summary>
        /// 第一个调用的方法!Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token to monitor for initialization cancellation, which can occur when VS is shutting down.</param>
        /// <param name="progress">A provider for progress updates.</param>
        /// <returns>A task representing the async work of package initialization, or an already completed task if there is none. Do not return null from this method.</returns>
        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
        

            // This logs the start of initialization with the package GUID, so a log can show
            // whether the package was loaded at all.
            GlobalConfig.Loger( 
$@"::===========Initialize 初始化开始啦===========::
VSPackage Guid = {PackageGuidString}");

            //初始化Options页面
            Options<OptionPageGrid>.SettingsManager = new Microsoft.VisualStudio.Threading.AsyncLazy<ShellSettingsManager>(
                () => Task.FromResult(new ShellSettingsManager(this)), ThreadHelper.JoinableTaskFactory);
      
            //工具-》选项 的配置页面实例
            GlobalConfig.OptionPage =await Options<OptionPageGrid>.GetLiveInstanceAsync(cancellationToken);
            // This must run after GlobalConfig.OptionPage is assigned, because the derived
            // settings are built from that page instance.
            await GlobalConfig.LoadFromOptionsAsync();

            //切换到主线程执行
            await this.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
            // Base initialization runs after the switch, so it always happens on the UI thread.
            // The options load above runs before the switch and may happen on a background thread.
            await base.InitializeAsync(cancellationToken, progress);

        }


        private Task<ShellSettingsManager> GetSettingsManager()
        {
            return Task.FromResult(new ShellSettingsManager(this));
        }

    }

    /// <summary>
    /// 配置页面内的所有内容集合
    /// <para>ini文件内的[Config]配置填充对象</para>
    /// </summary>
    internal class OptionPageGrid : Options<OptionPageGrid>
    {
        private char accessKey;
        /// <summary>
        /// Accepts only ASCII digits and letters: '0'-'9' (48-57), 'A'-'Z' (65-90) and 'a'-'z'
        /// (97-122). For example 'c' (99) passes, while '_' (95) and any non-ASCII character fail.
        /// </summary>
        private bool AccessKeyCheck(char key)
        {
            //47 58  数字
            if (key > 47 && key < 58)
                return true;
            //64 91 大写字母
            if (key > 64 && key < 91)
                return true;
            //96 123 小写字母
            if (key > 96 && key < 123)
                return true;
            return false;
        }
        /// <summary>
        /// 过滤器快捷键
        /// </summary>
        [Category("基础")]
        [DisplayName("过滤器快捷键")]
        [Description("默认为ALT+C 设置后为ALT+你输入的内容(作用：让候选区只显示插件内的提示)只能填写字母与数字,填写错误则为默认的C")]
        [GridCellLength(1)]
        [DefaultValue('C')]
        public char AccessKey
        {
            // This returns the last valid key that was set. The setter never stores anything
            // outside ASCII letters and digits.
            get
            {
                return accessKey;
            }
            set
            {
                // An invalid key is silently ignored and the field keeps its previous value, so
                // the default 'C' stays in place until a valid key is set.
                if (AccessKeyCheck(value))
                {
                    accessKey = value;
                }
            }
        }
        /// <summary>
        /// 启用禁用插件
        /// </summary>
        [Category("基础")]
        [DisplayName("是否启用插件")]
        [Description("不必禁用插件重启vs达到关闭插件的目的")]
        [DefaultValue(true)]
        public bool IsEnable { get; set; }
        /// <summary>
        /// 排除的文件类型
        /// </summary>
        [Category("基础")]
        [DisplayName("排除的文件类型")]
        [Description("多个类型使用 \";\" 进行分隔,例如 \".md;.js\" 插件将不在配置项内工作!")]
        [DefaultValue("")]
        public string ExcludeExtensions { get; set; }
        /// <summary>
        /// 例如你的方法名叫"调用",那么"diaoyong"和"tiaoyong"都会被显示出来，关闭本选项后只取第一个！
        /// </summary>
        [Category("基础")]
        [DisplayName("多音字全部显示")]
        [Description("例如你的方法名叫\"调用\",那么\"diaoyong\"和\"tiaoyong\"都会被显示出来，关闭本选项后只取第一个！")]
        [DefaultValue(true)]
        public bool EnableMultipleSpellings { get; set; }
        /// <summary>
        /// 预检模式
        /// </summary>
        [Category("字符预检")]
        [DisplayName("预检模式")]
        [Description("快速预检条目的方案。注意：仅首字符时，如果书写习惯为\"_私有字段\"时会略过\"_\"判断其余有效首字符即\"私\"")]
        [DefaultValue(PreMatchType.仅首字符)]
        public PreMatchType PreMatchType { get; set; }

        /// <summary>
        /// 是否启动内置的拼音字典
        /// </summary>
        [Category("字典")]
        [DisplayName("启用内置的拼音字典")]
        [Description("插件内自带拼音字典，如果关闭则获取自定义字典不在使用内置字典。注意：当自定义字典读取失败/异常时，强制使用内置字典！")]
        [DefaultValue(true)]
        public bool EnableBuiltInPinyinDic { get; set; }
        /// <summary>
        /// 字典的绝对路径
        /// </summary>
        [Category("字典")]
        [Description("字典的绝对路径,例如 \"F:\\ZalteVanDic\\dic.txt\"注意：当自定义字典读取失败/异常时，强制使用内置字典！")]
        [DisplayName("自定义字典文件路径")]
        public string CustomDictionaryPath { get; set; }

        /// <summary>
        /// 字典词分隔字符 行分割请使用“\r\n”匹配windows
        /// </summary>
        [DisplayName("自定义字典词分隔字符")]
        [Category("字典")]
        [Description("例如\"你 ni\" 中间使用\" \"(空格)分隔时,这里只需要填写一个\" \"。注意：字典内应默认每一行为一个字，多行应使用\\r\\n分隔。当自定义字典读取失败/异常时，强制使用内置字典！")]
        public string CustomDictionarySplitString { get; set; }

        /// <summary>
        /// This property has no setter and is ReadOnly in the grid, so it is only shown to the
        /// user. The getter always returns the same constant, whatever is stored.
        /// </summary>
        [Category("使用说明")]
        [DisplayName("使用说明")]
        [Description("访问文中地址获取更详细的介绍")]
        [DefaultValue("http://bbs.example/forum.php?mod=viewthread&tid=2463&highlight=%E6%8F%92%E4%BB%B6")]
        [ReadOnly(true)]
        public string Url
        {
            get
            {
                return "http://bbs.example/forum.php?mod=viewthread&tid=2463&highlight=%E6%8F%92%E4%BB%B6";
            }
        }
    }
}
