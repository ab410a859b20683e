/*
 * Checks BackupTask and BackupTaskSchedule without a UI. It tests that optionIndex maps each
 * schedule type's list index to the compared option and back, that writeFfsFile writes a Mirror
 * batch job with one Pair per folder pair, and that an XmlSerializer round trip keeps the schedule
 * and drops the process.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Xunit;

namespace WelmeLia.Tests
{
    public class BackupTaskTest
    {
        //the option list index of EditTaskDlg, and what timerCBF compares for it
        [Theory]
        [InlineData(BackupTaskSchedule.TYPE_MINUTE, 2, 60)]
        [InlineData(BackupTaskSchedule.TYPE_WEEK, 6, (int)DayOfWeek.Saturday)]
        [InlineData(BackupTaskSchedule.TYPE_MONTH, 30, 31)]
        public void optionIndexGivesTheOptionAndBack(int type, int optionIndex, int option)
        {
            BackupTaskSchedule schedule = new BackupTaskSchedule();
            schedule.type = type;
            // type is set before optionIndex, since the setter reads type to choose the mapping:
            // minute index 2 gives INTERVAL_MINUTES[2] = 60, month index 30 gives day 31, and week
            // index 6 stays 6.
            schedule.optionIndex = optionIndex;

            Assert.Equal(option, schedule.option);
            Assert.Equal(optionIndex, schedule.convertOptionToOptionIndex());
            if (type == BackupTaskSchedule.TYPE_WEEK)
            {
                Assert.Equal((DayOfWeek)option, schedule.convertWeekOption());
            }
        }

        [Fact]
        public void writeFfsFileWritesAMirrorBatchJobOfEachPair()
        {
            // dataFolder is static, so pointing it at a fresh temporary folder keeps the batch
            // file out of the user's data folder; the folder is deleted at the end.
            BackupTask.dataFolder = Path.Combine(Path.GetTempPath(), "WelmeLia.Tests." + Guid.NewGuid());
            BackupTask task = new BackupTask { type = BackupTask.TYPE_SCHEDULED, name = "docs" };
            task.folderPairs.Add(new BackupFolderPair { local = "C:\\Docs", remote = "E:\\Backup\\Docs" });
            task.folderPairs.Add(new BackupFolderPair { local = "C:\\Photos", remote = "E:\\Backup\\Photos" });

            task.writeFfsFile();

            Assert.Equal(Path.Combine(BackupTask.dataFolder, "docs.ffs_batch"), task.getFfsFilename());
            XElement root = XDocument.Load(task.getFfsFilename()).Root;
            Assert.Equal("FreeFileSync", root.Name.LocalName);
            Assert.Equal("BATCH", (string)root.Attribute("XmlType"));
            Assert.Equal("Mirror", (string)root.Element("Synchronize").Element("Variant"));
            // Each Pair becomes a (Left, Right) tuple, so the order and contents of both pairs are
            // compared in one assertion.
            var pairs = root.Element("FolderPairs").Elements("Pair").Select(pair => ((string)pair.Element("Left"), (string)pair.Element("Right")));
            Assert.Equal(new[] { ("C:\\Docs", "E:\\Backup\\Docs"), ("C:\\Photos", "E:\\Backup\\Photos") }, pairs);
            Directory.Delete(BackupTask.dataFolder, true);
        }

        //AppConfig saves the tasks with XmlSerializer: the schedule comes back whole, the process never
        [Fact]
        public void aTaskComesBackFromTheSavedConfig()
        {
            BackupTask task = new BackupTask { type = BackupTask.TYPE_SCHEDULED, name = "docs", running = true };
            task.folderPairs.Add(new BackupFolderPair { local = "C:\\Docs", remote = "E:\\Docs" });
            task.schedule = new BackupTaskSchedule { type = BackupTaskSchedule.TYPE_MONTH, startHour = 7, startMin = 30, enabled = true, lastTimeRun = 1700000000 };
            // With type already TYPE_MONTH from the initializer, index 14 is stored as option 15,
            // which the assertions below check.
            task.schedule.optionIndex = 14;
            // Any live process will do here; rtsProcess carries XmlIgnore, so it must come back
            // null.
            task.rtsProcess = System.Diagnostics.Process.GetCurrentProcess();

            XmlSerializer serializer = new XmlSerializer(typeof(BackupTask));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, task);
            BackupTask saved = (BackupTask)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(("docs", BackupTask.TYPE_SCHEDULED, true), (saved.name, saved.type, saved.running));
            Assert.Equal("E:\\Docs", saved.folderPairs.Single().remote);
            Assert.Equal((BackupTaskSchedule.TYPE_MONTH, 15, 7, 30, true, 1700000000L), (saved.schedule.type, saved.schedule.option, saved.schedule.startHour, saved.schedule.startMin, saved.schedule.enabled, saved.schedule.lastTimeRun));
            Assert.Null(saved.rtsProcess);
        }
    }
}
