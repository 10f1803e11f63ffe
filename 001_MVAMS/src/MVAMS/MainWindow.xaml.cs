/*
 * Hosts plug-in modules in a borderless WPF window and checks each opened module for a newer
 * version it can download and launch. The constructor prepares a per-user folder, makes it the
 * working directory, extracts a bundled resource there and loads module assemblies from a
 * subfolder into ModuleController.Modules. Window_Loaded either opens a lone module at once or
 * builds a three-column tile grid whose buttons call OpenModule by index. OpenModule runs a
 * BackgroundWorker that compares local and remote XML version files; if one is newer, a
 * FileDownloader is prepared, started from the update panel, and its completion launches the file
 * and closes the window. Modules are called by member name at run time, and ActiveModuleIndex
 * tracks which one is open so it can be stopped before another opens or the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Xml;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using Strings;
using FileDownloads;

namespace MVAMS
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        #region Updater
        /// <summary>
        /// Created only when the worker reports a newer version; stays null otherwise and is reset
        /// to null by CancelButton_Click, so the download buttons rely on the update panel being
        /// shown first.
        /// </summary>
        private FileDownloader UpdateDownloader;
        /// <summary>
        /// Local target path and remote source of the pending update, written on the worker thread
        /// in UpdateWorker_DoWork and read on the UI thread once the worker has completed.
        /// </summary>
        private string FileDownloadLocation = "";
        private string FileDownloadLink = "";
        #endregion

        #region Thread Handler
        /// <summary>
        /// Runs the version check off the UI thread; OpenModule starts it only when it is idle, so
        /// a check already running is not restarted by a second module switch.
        /// </summary>
        private BackgroundWorker UpdateWorker;
        /// <summary>
        /// Index into ModuleController.Modules of the module shown in detailPanel, or -1 when none
        /// is active.
        /// </summary>
        private int ActiveModuleIndex = -1;
        #endregion

        #region Initialize Function
        public MainWindow()
        {
            InitializeComponent();

            FileDownloadLocation = TextTable.GetString6();
            FileDownloadLink = TextTable.GetString6();

            UpdateWorker = new BackgroundWorker();
            UpdateWorker.DoWork += new DoWorkEventHandler(UpdateWorker_DoWork);
            UpdateWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(UpdateWorker_RunWorkerCompleted);

            // The per-user folder under LocalApplicationData becomes the current directory below,
            // so every relative path used later (module folder, update folders, extracted
            // resource) resolves inside it.
            string ApplicationFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), TextTable.GetString7());

            if (!Directory.Exists(ApplicationFolderPath))
            {
                try
                {
                    Directory.CreateDirectory(ApplicationFolderPath);
                }
                catch (Exception e)
                {
                    // Without this folder nothing else can run, so the window closes right after
                    // the error is shown.
                    MessageBox.Show(TextTable.GetString8() + e.ToString(), TextTable.GetString9(), MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Close();
                    return;
                }
            }

            Directory.SetCurrentDirectory(ApplicationFolderPath);

            try
            {
                // Same name is used for resource and target, so the file lands under that name in
                // the working directory; a failure here also ends startup.
                ExtractFileFromResources(TextTable.GetString10(), TextTable.GetString10(), false);
            }
            catch (Exception e)
            {
                MessageBox.Show(TextTable.GetString11() + e.ToString(), TextTable.GetString12(), MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
                return;
            }

            if (Directory.Exists(TextTable.GetString13()))
            {
                List<string> LoadedModulesName = new List<string>();

                // Each file is a candidate module only if its lowercased path ends with the
                // expected suffix; other files in the folder are ignored.
                string[] ModuleFilesPath = Directory.GetFiles(TextTable.GetString13());

                foreach (string ModuleFilePath in ModuleFilesPath)
                {
                    if (ModuleFilePath.ToLower().EndsWith(TextTable.GetString14()))
                    {
                        try
                        {
                            string FileLocation = Environment.CurrentDirectory + TextTable.GetString15() + ModuleFilePath;
                            // LoadFile needs an absolute path, so the working directory is joined
                            // with the relative path returned by GetFiles.
                            Assembly ModuleAssembly = Assembly.LoadFile(FileLocation);
                            foreach (Type ModuleExportedType in ModuleAssembly.GetExportedTypes())
                            {
                                // Every exported type is built with its parameterless constructor;
                                // if construction or the member lookup below throws, the catch at
                                // the end skips the rest of that assembly.
                                object ModuleClassObject = Activator.CreateInstance(ModuleExportedType);
                                // The presence of this member marks a type as a module; the same
                                // member later supplies the element placed in detailPanel.
                                if (GetModuleMember(ModuleClassObject, TextTable.GetString16()) != null)
                                {
                                    ModuleController.Module ModuleObject = new ModuleController.Module();
                                    ModuleObject.Component = ModuleClassObject;
                                    ModuleObject.ModuleImage = InvokeModuleMember(ModuleClassObject, TextTable.GetString17());
                                    ModuleObject.ModuleName = InvokeModuleMember(ModuleClassObject, TextTable.GetString18());
                                    ModuleObject.Version = ModuleAssembly.GetName().Version.ToString();
                                    ModuleObject.ObjectName = InvokeModuleMember(ModuleClassObject, TextTable.GetString19());
                                    if (!LoadedModulesName.Contains(ModuleObject.ObjectName))
                                    {
                                        // Registration also needs the file name to match
                                        // ObjectName plus the suffix, compared case-insensitively,
                                        // so a module type in a wrongly named file is loaded but
                                        // silently not listed.
                                        if (ModuleFilePath.Replace(TextTable.GetString20(), TextTable.GetString6()).ToLower() == ModuleObject.ObjectName.ToLower() + TextTable.GetString14())
                                        {
                                            ModuleController.Modules.Add(ModuleObject);
                                            LoadedModulesName.Add(ModuleObject.ObjectName);
                                        }
                                    }
                                    else
                                    {
                                        // A second module with an ObjectName already taken is not
                                        // registered; the first one found keeps the name.
                                        MessageBox.Show(TextTable.GetString21() + ModuleObject.ObjectName + TextTable.GetString22() + Environment.CurrentDirectory + TextTable.GetString15() + ModuleFilePath + TextTable.GetString23(), TextTable.GetString24(), MessageBoxButton.OK, MessageBoxImage.Warning);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(TextTable.GetString25() + Environment.CurrentDirectory + TextTable.GetString15() + ModuleFilePath + TextTable.GetString26() + e.ToString(), TextTable.GetString27(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }

            // Menu and update panels start shifted, collapsed and transparent; the storyboards
            // started later bring them into view.
            menuPanel.Margin = new Thickness(0, 45, 0, 0);
            menuSpacer.Height = 0;
            menuPanel.Opacity = 0;

            updatePanel.Margin = new Thickness(0, 45, 0, 0);
            updateSpacer.Height = 0;
            updatePanel.Opacity = 0;
            // The hidden update panel must not catch clicks meant for the controls beneath it.
            updatePanel.IsHitTestVisible = false;
        }

        /// <summary>
        /// Fetches a URL as text over a single HTTP/1.0 connection with no keep-alive, a 60-second
        /// timeout, an empty proxy and the default credentials; any exception yields null instead
        /// of being thrown.
        /// </summary>
        internal static string DownloadString(Uri myUri)
        {
            string webResponse = null;
            try
            {
                System.Net.HttpWebRequest WebReq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(myUri);
                WebReq.ProtocolVersion = System.Net.HttpVersion.Version10;
                WebReq.ServicePoint.ConnectionLimit = 1;
                WebReq.UserAgent = TextTable.GetString29();
                WebReq.Timeout = 60000;
                WebReq.Proxy = new System.Net.WebProxy();
                WebReq.KeepAlive = false;
                WebReq.Credentials = System.Net.CredentialCache.DefaultCredentials;
                using (System.Net.HttpWebResponse WebResp = (System.Net.HttpWebResponse)WebReq.GetResponse())
                {
                    using (Stream WebStream = WebResp.GetResponseStream())
                    {
                        using (StreamReader WebStreamReader = new StreamReader(WebStream))
                        {
                            webResponse = WebStreamReader.ReadToEnd();
                        }
                    }
                }
            }
            catch { }
            return webResponse;
        }

        /// <summary>
        /// Receives the active module's ObjectName. For each local status file in that module's
        /// update folder it downloads the remote file of the same name and compares the versions in
        /// both; the first newer remote version sets Result to true, stores the download link and
        /// target path, deletes any old copy at the target and stops the scan.
        /// </summary>
        private void UpdateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string[] UpdateStatusPaths = Directory.GetFiles(TextTable.GetString36() + (string)e.Argument);

                XmlReaderSettings SafeXmlSettings = new XmlReaderSettings();
                SafeXmlSettings.DtdProcessing = DtdProcessing.Prohibit;
                // The remote XML comes from the network, so DTDs are refused and no external
                // resources are resolved while parsing it.
                SafeXmlSettings.XmlResolver = null;

                foreach (string UpdateStatusPath in UpdateStatusPaths)
                {
                    try
                    {
                        System.Xml.Linq.XElement LocalUpdate = System.Xml.Linq.XElement.Load(UpdateStatusPath);
                        System.Xml.Linq.XElement WebUpdate;
                        // When DownloadString returns null, building the StringReader throws and
                        // this status file is skipped by the inner catch.
                        using (XmlReader WebReader = XmlReader.Create(new StringReader(DownloadString(new Uri(TextTable.GetString37() + (string)e.Argument + TextTable.GetString38() + Path.GetFileName(UpdateStatusPath)))), SafeXmlSettings))
                        {
                            WebUpdate = System.Xml.Linq.XElement.Load(WebReader);
                        }

                        string LocalVersion = LocalUpdate.Element(TextTable.GetString39()).Value;
                        string WebVersion = WebUpdate.Element(TextTable.GetString39()).Value;
                        VersionNumber LocalFormat = new VersionNumber(LocalVersion);
                        VersionNumber WebFormat = new VersionNumber(WebVersion);

                        // Only a strictly newer remote version counts; an equal one leaves Result
                        // null, so RunWorkerCompleted does nothing.
                        if (WebFormat.IsNewerThan(LocalFormat))
                        {
                            e.Result = true;
                            FileDownloadLink = WebUpdate.Element(TextTable.GetString40()).Value;
                            FileDownloadLocation = TextTable.GetString41() + (string)e.Argument + TextTable.GetString42();
                            if (File.Exists(FileDownloadLocation))
                            {
                                File.Delete(FileDownloadLocation);
                            }
                            break;
                        }
                    }
                    catch { } //Ignore broken files
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork, so the link and location written by the worker are
        /// visible here; the downloader is only prepared and the panel shown, the download itself
        /// waits for UpdateButton_Click.
        /// </summary>
        private void UpdateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && e.Result != null) //Check if this worker finish work, without error and update is found.
            {
                UpdateDownloader = new FileDownloader(new Uri(FileDownloadLink), FileDownloadLocation);
                UpdateDownloader.StatusChanged += new FileDownloader.StatusChangedHandler(UpdateDownloader_StatusChanged);
                UpdateDownloader.ProgressChanged += new FileDownloader.ProgressChangedHandler(UpdateDownloader_ProgressChanged);
                progressBar.Value = 0;
                ShowUpdatePanel();
            }
            //another way, ignore update
        }
        #endregion

        #region Generic Function
        /// <summary>
        /// Copies an application resource, addressed by a fixed URI prefix plus filename, to
        /// location on disk. The whole stream is read into one buffer sized from its Length, then
        /// written through a FileStream opened with FileMode.Create.
        /// </summary>
        public static void ExtractFileFromResources(string filename, string location, bool overwrite)
        {
            Stream sr = System.Windows.Application.GetResourceStream(new Uri(TextTable.GetString5() + filename)).Stream;
            if (sr != null)
            {
                if (overwrite)
                {
                    if (File.Exists(location))
                    {
                        File.Delete(location);
                    }
                }
                BinaryReader br = new BinaryReader(sr);
                BinaryWriter bw = new BinaryWriter(new FileStream(location, System.IO.FileMode.Create));
                byte[] bytes = new byte[sr.Length];
                sr.Read(bytes, 0, bytes.Length);
                bw.Write(bytes);
                br.Close();
                bw.Close();
                sr.Close();
            }
        }

        /// <summary>
        /// Reads a named property or field from an object at run time through the C# runtime
        /// binder, like writing module.Name on a dynamic value; a missing member throws
        /// RuntimeBinderException.
        /// </summary>
        private static dynamic GetModuleMember(object module, string memberName)
        {
            CallSite<Func<CallSite, object, object>> site = CallSite<Func<CallSite, object, object>>.Create(
                Microsoft.CSharp.RuntimeBinder.Binder.GetMember(CSharpBinderFlags.None, memberName, typeof(MainWindow),
                    new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            // The binder checks access as if called from MainWindow, so only members visible to
            // this class, such as public members of a module type, can be reached.
            return site.Target(site, module);
        }

        /// <summary>
        /// Calls a named parameterless method at run time and returns its result as dynamic, the
        /// same as module.Name() on a dynamic value.
        /// </summary>
        private static dynamic InvokeModuleMember(object module, string memberName)
        {
            CallSite<Func<CallSite, object, object>> site = CallSite<Func<CallSite, object, object>>.Create(
                Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(CSharpBinderFlags.None, memberName, null, typeof(MainWindow),
                    new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            return site.Target(site, module);
        }

        /// <summary>
        /// Calls a named parameterless method at run time and discards any return value; a missing
        /// method throws, which callers catch.
        /// </summary>
        private static void CallModuleMember(object module, string memberName)
        {
            CallSite<Action<CallSite, object>> site = CallSite<Action<CallSite, object>>.Create(
                Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, memberName, null, typeof(MainWindow),
                    new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            site.Target(site, module);
        }
        #endregion

        #region Click Event
        /// <summary>
        /// Unchecking the toggle first makes ModuleListSwitcher pick the closing animation.
        /// </summary>
        private void CloseModuleList(object sender, RoutedEventArgs e)
        {
            menuToggle.IsChecked = false;
            ModuleListSwitcher();
        }

        private void ModuleButtonClick(object sender, RoutedEventArgs e)
        {
            menuToggle.IsChecked = false;
            ModuleListSwitcher();
            // The button Tag holds the module's index in ModuleController.Modules, set in
            // LoadModuleList.
            OpenModule((int)((Button)e.OriginalSource).Tag);
        }
        #endregion

        #region Javascript-like Function
        /// <summary>
        /// Lays modules out three per row, adding a 159-pixel row at every third module. For five
        /// modules, indices 0 to 2 fill row 0, index 3 starts row 1 at column 0 and index 4 sits at
        /// row 1 column 1, giving two rows.
        /// </summary>
        private void LoadModuleList()
        {
            int RowNumber = 0;
            int ColNumber = 0;
            int MaxModuleCount = ModuleController.Modules.Count;
            for (int i = 0; i < MaxModuleCount; i++)
            {
                if (i % 3 == 0)
                {
                    RowDefinition ModuleGridRow = new RowDefinition();
                    ModuleGridRow.Height = new GridLength(159);
                    tileGrid.RowDefinitions.Add(ModuleGridRow);
                }
                Grid ModuleGrid = new Grid();
                ModuleGrid.Margin = new Thickness(10, 10, 10, 10);
                ModuleGrid.VerticalAlignment = VerticalAlignment.Center;
                ModuleGrid.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                ModuleGrid.HorizontalAlignment = HorizontalAlignment.Center;
                Grid.SetRow(ModuleGrid, RowNumber);
                Grid.SetColumn(ModuleGrid, ColNumber);

                Image ModuleIcon = new Image();
                ModuleIcon.IsHitTestVisible = false;
                ModuleIcon.HorizontalAlignment = HorizontalAlignment.Center;
                ModuleIcon.VerticalAlignment = VerticalAlignment.Top;
                ModuleIcon.Width = 237;
                ModuleIcon.Height = 110;
                // The module's image member is assumed to return a BitmapImage; any other type
                // makes this cast throw.
                ModuleIcon.Source = (BitmapImage)ModuleController.Modules[i].ModuleImage;
                ModuleGrid.Children.Add(ModuleIcon);

                Button ModuleButton = new Button();
                ModuleButton.Content = ModuleController.Modules[i].ModuleName;
                ModuleButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                ModuleButton.Background = new SolidColorBrush(Color.FromArgb(255, 245, 131, 4));
                ModuleButton.BorderThickness = new Thickness(0, 0, 0, 0);
                ModuleButton.FontSize = 16;
                ModuleButton.HorizontalAlignment = HorizontalAlignment.Stretch;
                ModuleButton.VerticalAlignment = VerticalAlignment.Stretch;
                ModuleButton.Style = (Style)this.FindResource(TextTable.GetString28());
                // Index stored for ModuleButtonClick, so the tile order must match the order of
                // ModuleController.Modules.
                ModuleButton.Tag = i;
                ModuleButton.Click += new RoutedEventHandler(ModuleButtonClick);
                Grid.SetRow(ModuleButton, 2);
                ModuleGrid.Children.Add(ModuleButton);

                tileGrid.Children.Add(ModuleGrid);
                if (ColNumber == 2)
                {
                    RowNumber++;
                    ColNumber = 0;
                }
                else
                {
                    ColNumber++;
                }
            }
            //Dynamically load available modules
        }

        private void OpenModuleList_Completed(object sender, EventArgs e)
        {
            menuToggle.IsChecked = true;
            ModuleListSwitcher();
        }

        /// <summary>
        /// Stops the active module, starts the chosen one, puts its element in detailPanel and then
        /// starts an update check for it. Any exception shows an error box and leaves the detail
        /// area as far as it got.
        /// </summary>
        private void OpenModule(int Position)
        {
            try
            {
                if (ActiveModuleIndex >= 0)
                {
                    try
                    {
                        // A module whose stop call throws keeps its index here, but the index is
                        // overwritten right after the new module starts.
                        CallModuleMember(ModuleController.Modules[ActiveModuleIndex].Component, TextTable.GetString30());
                        ActiveModuleIndex = -1;
                    }
                    catch { }
                }
                CallModuleMember(ModuleController.Modules[Position].Component, TextTable.GetString31());
                ActiveModuleIndex = Position;
                detailOverlay.Visibility = Visibility.Hidden;
                detailPanel.Children.Clear();
                moduleNameText.Text = ModuleController.Modules[Position].ModuleName;
                // detailPanel was cleared just before, so it only ever holds the active module's
                // element.
                detailPanel.Children.Add(GetModuleMember(ModuleController.Modules[Position].Component, TextTable.GetString16()));
                ((Storyboard)this.Resources[TextTable.GetString33()]).Begin();
                if (!UpdateWorker.IsBusy)
                {
                    // The module's ObjectName selects both the local update folder and the remote
                    // path that DoWork checks.
                    UpdateWorker.RunWorkerAsync(ModuleController.Modules[Position].ObjectName);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(TextTable.GetString34() + e.ToString(), TextTable.GetString35(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region Moving
        private void MoveWindow_MouseButtonEvent(object sender, MouseButtonEventArgs e)
        {
            // The window has no system title bar, so dragging is done by hand from a mouse-button
            // event.
            this.DragMove();
        }
        #endregion

        #region Application Button
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void MenuToggle_Click(object sender, RoutedEventArgs e)
        {
            ModuleListSwitcher();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With exactly one module there is nothing to choose, so the menu stays hidden, the
            // module opens at once and the toggle is disabled.
            if (ModuleController.Modules.Count == 1)
            {
                menuPanel.Visibility = Visibility.Hidden;
                OpenModule(0);
                menuToggle.IsEnabled = false;
                return;
            }
            clipGrid.ClipToBounds = true;
            welcomeText.Opacity = 0;
            Storyboard OpenModuleList = this.Resources[TextTable.GetString47()] as Storyboard;
            // Once the opening animation ends, OpenModuleList_Completed checks the toggle and
            // shows the module list.
            OpenModuleList.Completed += new EventHandler(OpenModuleList_Completed);
            OpenModuleList.Begin();
            // Tiles are built while the animation runs, after Begin has been called.
            LoadModuleList();
        }
        #endregion

        #region Submit Event
        private void ApplicationActivated(object sender, EventArgs e)
        {
            // Active window: full-alpha title chrome, a stronger shadow and a fully opaque logo.
            shadowEffect.Opacity = 0.4;
            shadowEffect.BlurRadius = 12;
            titleText.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            leftLine.Stroke = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            rightLine.Stroke = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            accentRectangle.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            logoImage.Opacity = 1;
        }

        private void ApplicationDeactivated(object sender, EventArgs e)
        {
            shadowEffect.Opacity = 0.3;
            shadowEffect.BlurRadius = 8;
            // Alpha 128 of 255 dims the chrome to about half while the window is inactive.
            titleText.Foreground = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255));
            leftLine.Stroke = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255));
            rightLine.Stroke = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255));
            accentRectangle.Fill = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255));
            logoImage.Opacity = 0.5;
        }

        /// <summary>
        /// Stops the active module, then calls a second member on every module, ignoring each
        /// failure so one module cannot block the others; the panel and module list are emptied
        /// last.
        /// </summary>
        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ActiveModuleIndex >= 0)
            {
                try
                {
                    CallModuleMember(ModuleController.Modules[ActiveModuleIndex].Component, TextTable.GetString30());
                    ActiveModuleIndex = -1;
                }
                catch { }
            }
            foreach (ModuleController.Module Module in ModuleController.Modules)
            {
                try
                {
                    CallModuleMember(Module.Component, TextTable.GetString48());
                }
                catch { }
            }
            detailPanel.Children.Clear();
            ModuleController.Modules.Clear();
        }
        #endregion

        #region Animation
        private void ShowUpdatePanel()
        {
            // The panel always opens on the status view; UpdateButton_Click swaps it for the
            // progress view.
            updateStatusGrid.Visibility = Visibility.Visible;
            progressGrid.Visibility = Visibility.Hidden;
            updatePanel.IsHitTestVisible = true;
            ((Storyboard)this.Resources[TextTable.GetString45()]).Begin();
        }

        private void HideUpdatePanel()
        {
            updatePanel.IsHitTestVisible = false;
            ((Storyboard)this.Resources[TextTable.GetString46()]).Begin();
        }

        /// <summary>
        /// Follows the toggle state: checked shows the list and lets it take clicks, unchecked
        /// hides it and makes it click-through.
        /// </summary>
        private void ModuleListSwitcher()
        {
            if (menuToggle.IsChecked == true)
            {
                menuPanel.IsHitTestVisible = true;
                ((Storyboard)this.Resources[TextTable.GetString43()]).Begin();
            }
            else
            {
                menuPanel.IsHitTestVisible = false;
                ((Storyboard)this.Resources[TextTable.GetString44()]).Begin();
            }
        }

        #endregion

        #region Updater Event Catcher
        /// <summary>
        /// The downloader may report from another thread, so the handler is run on the UI thread
        /// through the Dispatcher before touching controls.
        /// </summary>
        private void UpdateDownloader_StatusChanged(object sender, FileDownloader.DownloadResult e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                switch (e)
                {
                    case FileDownloader.DownloadResult.Completed:
                        try
                        {
                            // Completed starts the downloaded file with the shell and closes this
                            // window; if the start fails, an error is shown and the window stays
                            // open.
                            System.Diagnostics.Process.Start(FileDownloadLocation);
                            this.Close();
                        }
                        catch
                        {
                            MessageBox.Show(TextTable.GetString52());
                            HideUpdatePanel();
                        }
                        break;
                    case FileDownloader.DownloadResult.Cancelled:
                        HideUpdatePanel();
                        break;
                    case FileDownloader.DownloadResult.Failed:
                        MessageBox.Show(TextTable.GetString52());
                        HideUpdatePanel();
                        break;
                    default:
                        break;
                }
            }));
        }

        /// <summary>
        /// Marshals each progress value to the UI thread before setting the bar.
        /// </summary>
        private void UpdateDownloader_ProgressChanged(object sender, int progress)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                progressBar.Value = progress;
            }));
        }
        #endregion

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Switches the panel to the progress view before starting the download.
            progressGrid.Visibility = Visibility.Visible;
            updateStatusGrid.Visibility = Visibility.Collapsed;
            try
            {
                // A failure to create the download folder is ignored here and only shows up when
                // the downloader reports a failure.
                Directory.CreateDirectory(TextTable.GetString49());
            }
            catch { }
            UpdateDownloader.Start();
        }

        /// <summary>
        /// Dismisses the offer and drops the prepared downloader and its paths, so a later check
        /// must find the update again.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            HideUpdatePanel();
            FileDownloadLink = TextTable.GetString6();
            FileDownloadLocation = TextTable.GetString6();
            UpdateDownloader = null;
        }

        private void CancelDownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Hiding the panel is left to the status handler, which does it when a Cancelled
            // result arrives.
            UpdateDownloader.Cancel(false);
        }

        /// <summary>
        /// Holds a four-part dotted version; parsing needs exactly four integer parts, and a string
        /// with any other part count leaves all four fields at zero.
        /// </summary>
        internal class VersionNumber
        {
            internal int Major;
            internal int Minor;
            internal int Build;
            internal int Revision;

            internal VersionNumber(string version = "")
            {
                TryParseVersion(version);
            }

            /// <summary>
            /// Returns false when parsing fails; int.TryParse sets a failed part to zero, and parts
            /// after it are not parsed at all.
            /// </summary>
            internal bool TryParseVersion(string version)
            {
                try
                {
                    string[] parts = version.Split(new char[] { '.' });
                    if (parts.Length == 4 && int.TryParse(parts[0], out Major) && int.TryParse(parts[1], out Minor) && int.TryParse(parts[2], out Build) && int.TryParse(parts[3], out Revision))
                    {
                        return true;
                    }
                }
                catch { }
                return false;
            }

            internal bool IsNewerThan(VersionNumber other)
            {
                if (Major < other.Major)
                {
                    return false;
                }
                if (Major > other.Major)
                {
                    return true;
                }
                if (Minor < other.Minor)
                {
                    return false;
                }
                if (Minor > other.Minor)
                {
                    return true;
                }
                if (Build < other.Build)
                {
                    return false;
                }
                if (Build > other.Build)
                {
                    return true;
                }
                if (Revision < other.Revision)
                {
                    return false;
                }
                if (Revision > other.Revision)
                {
                    return true;
                }
                return false;
            }

            public override string ToString()
            {
                // Joins the four parts with the separator from the string table.
                return Major.ToString() + TextTable.GetString51() + Minor.ToString() + TextTable.GetString51() + Build.ToString() + TextTable.GetString51() + Revision.ToString();
            }
        }
    }
}
