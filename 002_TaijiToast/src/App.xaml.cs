using System.Security.Principal;
using System.Windows;

namespace TaijiToast
{
    /// <summary>
    /// Checks the touch and pen registry once at logon, shows what the check reports, and ends.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            bool isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            TouchPenCheckManager manager = new TouchPenCheckManager(isAdmin);
            manager.MessageCallBackEvent += (message, title) => MessageBox.Show(message, title);
            manager.Start();
            Shutdown();
        }
    }
}
