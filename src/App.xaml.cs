using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;

namespace WelmeLia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        //FreeFileSync.exe and RealTimeSync.exe are installed here
        private static readonly string FFS_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "FreeFileSync");

        public ObservableCollection<BackupTask> rtsTasks = new ObservableCollection<BackupTask>();
        public ObservableCollection<BackupTask> schdTasks = new ObservableCollection<BackupTask>();
        public bool restartRTS;
        public bool runAtLogin;
        public bool mainWindowHidden;
        public MainWindow mainWindow;

        //held while this instance runs, so a second start can find it
        private static Mutex instanceMutex;

        public static App getInstance()
        {
            return (App)Application.Current;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool created_new;
            instanceMutex = new Mutex(true, "WelmeLia", out created_new);
            if (created_new == false)
            {
                //one instance only: show the running one instead
                WinApiUtil.PostMessage(WinApiUtil.HWND_BROADCAST, WinApiUtil.WM_SHOWWELMELIA, IntPtr.Zero, IntPtr.Zero);
                Shutdown();
                return;
            }

            //-ls is passed by the Run key at login
            if (Array.IndexOf(e.Args, "-ls") >= 0)
            {
                mainWindowHidden = true;
            }

            // The config is loaded after MainWindow is created, so its CollectionChanged handlers
            // see the tasks being added, and before it is shown, as Window_Loaded reads them.
            mainWindow = new MainWindow();
            AppConfig.getInstance().load();
            mainWindow.Show();
        }

        public void importStringResource()
        {
            //the strings are read in the user's language, English where none is shipped
            WelmeLia.Properties.Resources.Culture = CultureInfo.CurrentUICulture;
        }

        public string getResourceString(string key)
        {
            return WelmeLia.Properties.Resources.ResourceManager.GetString(key, WelmeLia.Properties.Resources.Culture);
        }

        /// <summary>
        /// Starts RealTimeSync on a real-time task's batch file and keeps its process, or runs a
        /// scheduled task's batch file once in FreeFileSync. Returns 0, or -1 when the program
        /// cannot be started.
        /// </summary>
        public int runTask(BackupTask task)
        {
            string args = "\"" + task.getFfsFilename() + "\"";
            try
            {
                if (task.type == BackupTask.TYPE_REALTIME)
                {
                    //a task keeps one RealTimeSync process at most
                    if (task.rtsProcess == null || task.rtsProcess.HasExited)
                    {
                        task.rtsProcess = Process.Start(Path.Combine(FFS_FOLDER, "RealTimeSync.exe"), args);
                    }
                }
                else
                {
                    Process.Start(Path.Combine(FFS_FOLDER, "FreeFileSync.exe"), args);
                }
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }

        public void stopTask(BackupTask task)
        {
            if (task.rtsProcess.HasExited == false)
            {
                task.rtsProcess.Kill();
            }
            task.rtsProcess = null;
        }
    }
}
