/*
 * Starts the application: sets up daily rolling file logging, connects the shared language service
 * to this application's resource dictionaries, applies the saved language and opens the main
 * window. On exit it flushes the log.
 */
using System;
using System.IO;
using System.Windows;
using RALNOVIA.M3App.Common;
using RALNOVIA.M3App.Views;
using Serilog;

namespace RALNOVIA.M3App
{
    /// <summary>
    /// 程序入口
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // 日志按天写入程序目录下的 Logs 文件夹
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "log-.txt"), rollingInterval: RollingInterval.Day)
                .CreateLogger();

            LanguageService lanService = Global.Instance.LanService;
            // Lookups are marshalled onto the UI thread with Dispatcher.Invoke because the
            // resources belong to that thread. A key that is missing, or whose value is not a
            // string, gives null.
            lanService.OnGetValue += key => Dispatcher.Invoke(() => TryFindResource(key) as string);
            lanService.OnChange += ChangeLanguage;

            // 应用保存的语言，未保存时为中文
            Enum.TryParse(Global.Instance.ReadINI("Language"), out Language language);
            lanService.Change(language);

            new MainWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log.CloseAndFlush();
            base.OnExit(e);
        }

        /// <summary>
        /// 切换语言字典
        /// </summary>
        /// <param name="language"></param>
        private void ChangeLanguage(Language language)
        {
            // Clear removes every merged dictionary, so afterwards only the chosen language
            // dictionary is merged into the application resources.
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = language == Language.Enghish ? Const.EnglishResourceUri : Const.ChineseResourceUri
            });
        }
    }
}
