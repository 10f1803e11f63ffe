/*
 * Entry point that sets the allowed TLS versions, then runs the application with MainWindow.
 */
namespace MVAMS
{
    using System;
    using System.Windows;

    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            // Set before any web request, so downloads can negotiate these protocol versions.
            System.Net.ServicePointManager.SecurityProtocol = (System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12);
            App app = new App();
            app.Run(new MainWindow());
        }
    }
}
