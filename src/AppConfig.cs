using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace WelmeLia
{
    /// <summary>
    /// The settings kept between starts: run at login and both task lists, with their running
    /// state and schedules, in one XML file beside the batch files. save() is called on each
    /// change and on the scheduler's ticks, and touches no UI element.
    /// </summary>
    public class AppConfig
    {
        private static readonly AppConfig instance = new AppConfig();

        public bool runAtLogin;
        public ObservableCollection<BackupTask> rtsTasks;
        public ObservableCollection<BackupTask> schdTasks;

        public static AppConfig getInstance()
        {
            return instance;
        }

        private static string getConfigFilename()
        {
            return Path.Combine(BackupTask.dataFolder, "config.xml");
        }

        public void save()
        {
            App app = App.getInstance();
            //one save at a time
            lock (this)
            {
                runAtLogin = app.runAtLogin;
                rtsTasks = app.rtsTasks;
                schdTasks = app.schdTasks;
                Directory.CreateDirectory(BackupTask.dataFolder);
                using (StreamWriter writer = new StreamWriter(getConfigFilename()))
                {
                    new XmlSerializer(typeof(AppConfig)).Serialize(writer, this);
                }
            }
        }

        /// <summary>
        /// Puts the saved settings into App. The tasks are added one by one with Add, so that
        /// MainWindow's CollectionChanged handlers subscribe to each. No file means an empty start.
        /// </summary>
        public void load()
        {
            if (File.Exists(getConfigFilename()) == false)
            {
                return;
            }
            AppConfig saved;
            using (StreamReader reader = new StreamReader(getConfigFilename()))
            {
                saved = (AppConfig)new XmlSerializer(typeof(AppConfig)).Deserialize(reader);
            }
            App app = App.getInstance();
            app.runAtLogin = saved.runAtLogin;
            foreach (BackupTask task in saved.rtsTasks)
            {
                app.rtsTasks.Add(task);
            }
            foreach (BackupTask task in saved.schdTasks)
            {
                app.schdTasks.Add(task);
            }
        }
    }
}
