using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace WelmeLia
{
    /// <summary>
    /// A real-time or scheduled backup task and its FreeFileSync batch file. The task grids
    /// generate their columns from public properties, so only name and running are properties.
    /// </summary>
    public class BackupTask : INotifyPropertyChanged
    {
        public const int TYPE_REALTIME = 0;
        public const int TYPE_SCHEDULED = 1;

        //the folder of the config and the batch files
        public static string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WelmeLia");

        public event PropertyChangedEventHandler PropertyChanged;

        public int type;
        public ObservableCollection<BackupFolderPair> folderPairs = new ObservableCollection<BackupFolderPair>();
        //null for a real-time task
        public BackupTaskSchedule schedule;
        //the RealTimeSync process of a running real-time task, never saved
        [XmlIgnore]
        public Process rtsProcess;

        public string name { get; set; }

        private bool isRunning;
        public bool running
        {
            get { return isRunning; }
            set
            {
                if (isRunning != value)
                {
                    isRunning = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("running"));
                }
            }
        }

        /// <summary>
        /// The batch file is named after the task, whose name is unique across both task lists.
        /// </summary>
        public string getFfsFilename()
        {
            return Path.Combine(dataFolder, name + ".ffs_batch");
        }

        /// <summary>
        /// Writes the task as a FreeFileSync batch job that mirrors each local folder to its
        /// remote folder.
        /// </summary>
        public void writeFfsFile()
        {
            Directory.CreateDirectory(dataFolder);
            XElement pairs = new XElement("FolderPairs", folderPairs.Select(pair => new XElement("Pair", new XElement("Left", pair.local), new XElement("Right", pair.remote))));
            XElement root = new XElement("FreeFileSync", new XAttribute("XmlType", "BATCH"), new XElement("Synchronize", new XElement("Variant", "Mirror")), pairs);
            new XDocument(root).Save(getFfsFilename());
        }
    }
}
