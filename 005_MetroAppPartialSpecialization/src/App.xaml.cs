using System;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace MetroAppPartialSpecialization
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public class App : Application
    {
        private static readonly Semaphore singleInstanceWatcher_;
        private static readonly bool createdNew_;
        // static constructors
        static App()
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            singleInstanceWatcher_ = new Semaphore(0, 1,
                executingAssembly.GetName().Name,
                out createdNew_
            );

            if (createdNew_ == false)
            {
                Environment.Exit(-1);
            }
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main()
        {
            var app = new global::MetroAppPartialSpecialization.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
