using System.Windows;

namespace PreInstallChecker
{
    public partial class App : Application
    {
    }
}
