/*
 * Code-behind for the main window. It binds to a MainViewModel, runs the check once on load and
 * again on demand, and handles copying the report, relaunching itself elevated and restarting into
 * firmware setup. Both elevated actions go through StartElevated, which starts a process through
 * the shell with the runas verb so Windows shows the UAC prompt. The Recheck button stays disabled
 * for each whole run, so clicking it cannot overlap two runs.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PreInstallChecker.Localization;

namespace PreInstallChecker.Views
{
    public partial class MainWindow : Window
    {
        // Win32 error raised when the user dismisses the UAC prompt.
        private const int ErrorCancelled = 1223;

        private readonly MainViewModel _vm = new();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = _vm;
            // The first check waits until the window is loaded, so the busy headline is visible
            // while the probe runs.
            Loaded += async (_, _) => await RecheckAsync();
        }

        private async Task RecheckAsync()
        {
            RecheckButton.IsEnabled = false;
            try
            {
                await _vm.RunAsync();
            }
            finally
            {
                RecheckButton.IsEnabled = true;
            }
        }

        private async void OnRecheck(object sender, RoutedEventArgs e) => await RecheckAsync();

        private void OnCopyReport(object sender, RoutedEventArgs e)
        {
            // The report uses the last completed run; copying during a run gives the results from
            // before that run.
            Clipboard.SetText(_vm.BuildReport());
            MessageBox.Show(this, Loc.T(
                "The report has been copied to the clipboard. Paste it into your message to RENBENEX support.",
                "Đã sao chép báo cáo vào clipboard. Dán vào tin nhắn gửi bộ phận hỗ trợ RENBENEX."),
                Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void OnRelaunchAsAdmin(object sender, RoutedEventArgs e)
        {
            // Relaunches the current executable with no arguments.
            var path = Process.GetCurrentProcess().MainModule!.FileName;
            // The window closes only once the elevated copy has started; after a declined prompt
            // or an error, this instance keeps running.
            if (StartElevated(path, "")) Close();
        }

        private void OnRebootToFirmware(object sender, RoutedEventArgs e)
        {
            var answer = MessageBox.Show(this,
                Loc.T("The PC will restart IMMEDIATELY into the UEFI settings screen. " +
                    "Save any open work before continuing.\n\n" +
                    "If BitLocker is on for the system drive: save the recovery key and suspend BitLocker first " +
                    "(see the BitLocker item), otherwise Windows will ask for the recovery key after Secure Boot is turned off.\n\n" +
                    "In UEFI: find Security or Boot → Secure Boot → Disabled → Save & Exit.\n\nRestart now?",
                    "Máy sẽ khởi động lại NGAY vào màn hình cài đặt UEFI. Lưu lại công việc đang mở trước khi tiếp tục.\n\n" +
                    "Nếu ổ hệ thống bật BitLocker: hãy lưu recovery key và tạm dừng BitLocker trước (xem mục BitLocker), " +
                    "nếu không Windows sẽ đòi recovery key sau khi tắt Secure Boot.\n\n" +
                    "Trong UEFI: tìm mục Security hoặc Boot → Secure Boot → Disabled → Save & Exit.\n\n" +
                    "Khởi động lại ngay?"),
                Title, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
            // The shutdown arguments are /r to restart, /fw to boot into firmware setup, and /t 0
            // for no delay; No is the default button, so pressing Enter does not restart.
            if (answer == MessageBoxResult.Yes) StartElevated("shutdown.exe", "/r /fw /t 0");
        }

        private bool StartElevated(string file, string args)
        {
            try
            {
                Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = true, Verb = "runas" });
                return true;
            }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == ErrorCancelled)
            {
                return false; // user declined UAC
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
    }
}
