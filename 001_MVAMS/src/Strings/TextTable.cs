namespace Strings
{
    /// <summary>
    /// The texts and names that MVAMS and FileDownloader use, one method per number.
    /// </summary>
    internal static class TextTable
    {
        /// <summary>
        /// Response header that says whether the server sends the rest of a partial file.
        /// </summary>
        internal static string GetString0()
        {
            return "Accept-Ranges";
        }

        /// <summary>
        /// Value of header 0 that allows a download to resume.
        /// </summary>
        internal static string GetString1()
        {
            return "bytes";
        }

        /// <summary>
        /// Debugger.Log category of file failures.
        /// </summary>
        internal static string GetString2()
        {
            return "IO";
        }

        /// <summary>
        /// Debugger.Log category of web failures.
        /// </summary>
        internal static string GetString3()
        {
            return "Web";
        }

        /// <summary>
        /// Debugger.Log category of other failures.
        /// </summary>
        internal static string GetString4()
        {
            return "Error";
        }

        /// <summary>
        /// Pack URI prefix of the files built into MVAMS as WPF resources.
        /// </summary>
        internal static string GetString5()
        {
            return "pack://application:,,,/";
        }

        internal static string GetString6()
        {
            return "";
        }

        /// <summary>
        /// The program folder under %LOCALAPPDATA%, the working directory.
        /// </summary>
        internal static string GetString7()
        {
            return "MVAMS";
        }

        internal static string GetString8()
        {
            return "The program folder could not be created.\r\n\r\n";
        }

        internal static string GetString9()
        {
            return "Start Error";
        }

        /// <summary>
        /// The resource written to the program folder at each start.
        /// </summary>
        internal static string GetString10()
        {
            return "ReadMe.txt";
        }

        internal static string GetString11()
        {
            return "The program files could not be written.\r\n\r\n";
        }

        internal static string GetString12()
        {
            return "Start Error";
        }

        /// <summary>
        /// The modules folder inside the program folder.
        /// </summary>
        internal static string GetString13()
        {
            return "Modules";
        }

        internal static string GetString14()
        {
            return ".dll";
        }

        internal static string GetString15()
        {
            return "\\";
        }

        /// <summary>
        /// Members of a module that the host reaches by name.
        /// </summary>
        internal static string GetString16()
        {
            return "ContentGrid";
        }

        internal static string GetString17()
        {
            return "GetImage";
        }

        internal static string GetString18()
        {
            return "GetName";
        }

        internal static string GetString19()
        {
            return "GetObjectName";
        }

        /// <summary>
        /// Prefix of each path that Directory.GetFiles returns for folder 13.
        /// </summary>
        internal static string GetString20()
        {
            return "Modules\\";
        }

        internal static string GetString21()
        {
            return "A module named ";
        }

        internal static string GetString22()
        {
            return " is already loaded, so ";
        }

        internal static string GetString23()
        {
            return " was skipped.";
        }

        internal static string GetString24()
        {
            return "Duplicate Module";
        }

        internal static string GetString25()
        {
            return "The module ";
        }

        internal static string GetString26()
        {
            return " could not be loaded.\r\n\r\n";
        }

        internal static string GetString27()
        {
            return "Module Error";
        }

        /// <summary>
        /// Key of the Style of the module tile buttons.
        /// </summary>
        internal static string GetString28()
        {
            return "TileButtonStyle";
        }

        /// <summary>
        /// User-Agent of update requests.
        /// </summary>
        internal static string GetString29()
        {
            return "MVAMS";
        }

        internal static string GetString30()
        {
            return "DeactivateModule";
        }

        internal static string GetString31()
        {
            return "ActivateModule";
        }

        /// <summary>
        /// Keys of the Storyboards in MainWindow.xaml.
        /// </summary>
        internal static string GetString33()
        {
            return "ShowModule";
        }

        internal static string GetString34()
        {
            return "The module could not be opened.\r\n\r\n";
        }

        internal static string GetString35()
        {
            return "Module Error";
        }

        /// <summary>
        /// Folder of the local update files; the module's ObjectName follows.
        /// </summary>
        internal static string GetString36()
        {
            return "Updates\\";
        }

        /// <summary>
        /// Base address of the update server, on this machine.
        /// </summary>
        internal static string GetString37()
        {
            return "http://localhost:8080/updates/";
        }

        internal static string GetString38()
        {
            return "/";
        }

        /// <summary>
        /// Element of an update file that holds the version a.b.c.d.
        /// </summary>
        internal static string GetString39()
        {
            return "Version";
        }

        /// <summary>
        /// Element of the web copy that holds the installer's address.
        /// </summary>
        internal static string GetString40()
        {
            return "Download";
        }

        /// <summary>
        /// The installer is downloaded to 41 + ObjectName + 42, inside folder 49.
        /// </summary>
        internal static string GetString41()
        {
            return "Downloads\\";
        }

        internal static string GetString42()
        {
            return "Setup.exe";
        }

        internal static string GetString43()
        {
            return "ShowMenu";
        }

        internal static string GetString44()
        {
            return "HideMenu";
        }

        internal static string GetString45()
        {
            return "ShowUpdate";
        }

        internal static string GetString46()
        {
            return "HideUpdate";
        }

        internal static string GetString47()
        {
            return "OpenModuleList";
        }

        /// <summary>
        /// Clean-up called on every module as the window closes; a module may lack it.
        /// </summary>
        internal static string GetString48()
        {
            return "UnloadModule";
        }

        internal static string GetString49()
        {
            return "Downloads";
        }

        internal static string GetString51()
        {
            return ".";
        }

        internal static string GetString52()
        {
            return "The update could not be downloaded or started.";
        }
    }
}
