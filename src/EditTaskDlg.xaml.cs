/*
 * Provides a window for adding or editing one backup task, either real-time or scheduled. The
 * caller sets taskType, modTaskIndex and modTask before the window loads, and the Loaded handler
 * uses them to fill the schedule controls or hide them, then copies an existing task's values into
 * the controls. Folder pairs are edited in a private observable collection bound to the grid. The
 * Add button validates each pair and can create a remote subfolder on disk straight away. Save
 * checks the name and the pairs, writes them into a new or the existing BackupTask, and hands it
 * to MainWindow's createTask or modifyTask before closing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using System.IO;

namespace WelmeLia
{
    /// <summary>
    /// Interaction logic for EditTaskDlg.xaml
    /// </summary>
    public partial class EditTaskDlg : Window
    {
        //-type = 0 : add RTS task
        //-type = 1 : add schd task
        public int taskType { get; set; }

        //if this is -1, Add, otherwise Modify with index
        public int modTaskIndex { get; set; }

        /// <summary>
        /// Task being edited; when it is non-null, Save writes the name, pairs and schedule into
        /// this same object rather than into a copy.
        /// </summary>
        public BackupTask modTask { get; set; }

        /// <summary>
        /// Working list of pairs shown in the grid. Changes made here reach a task only when Save
        /// runs, so Cancel leaves modTask's pairs untouched.
        /// </summary>
        ObservableCollection<BackupFolderPair> folderPairs { get; set; }

        //--------------------------------
        public EditTaskDlg()
        {
            // Must run first, because pairTbl and the other named controls are created by it.
            InitializeComponent();

            // Defaults to adding a real-time task. The caller overrides these values before the
            // window loads, since the Loaded handler reads them.
            taskType = BackupTask.TYPE_REALTIME;
            modTaskIndex = -1;

            //-----
            folderPairs = new ObservableCollection<BackupFolderPair>();
            folderPairs.CollectionChanged += folderPairs_CollectionChanged;

            // Sorting and reordering are disabled so that a grid row's SelectedIndex always
            // matches its index in folderPairs, which deletePairBtn_Click relies on.
            pairTbl.ItemsSource = folderPairs;
            pairTbl.CanUserAddRows = false;
            pairTbl.CanUserDeleteRows = false;
            pairTbl.CanUserReorderColumns = false;
            pairTbl.CanUserResizeRows = false;
            pairTbl.CanUserSortColumns = false;
        }

        /// <summary>
        /// Runs after the caller has set taskType and modTask. It first shapes the form for the
        /// task type, then overlays an edited task's values, so the schedule combos are filled
        /// before their indexes are set.
        /// </summary>
        private void editRtsTaskDlg_Loaded(object sender, RoutedEventArgs e)
        {
            if (taskType == BackupTask.TYPE_SCHEDULED)
            {
                //schd 기본 설정
                schdIntervalRdo.IsChecked = true;

                // Items are added in order from 0, so an item's index equals its hour (index 7 is
                // "7"). This lets the edit branch set SelectedIndex straight from startHour.
                for (int hourIndex = 0; hourIndex <= 23; hourIndex++)
                {
                    schdHourCombo.Items.Add(hourIndex.ToString());
                }
                schdHourCombo.SelectedIndex = 0;

                // As with hours, index equals minute (0..59), matching startMin when a task is
                // edited.
                for (int minIndex = 0; minIndex <= 59; minIndex++)
                {
                    schdMinCombo.Items.Add(minIndex.ToString());
                }
                schdMinCombo.SelectedIndex = 0;
            }
            else
            {
                //RTS는 이름이 없으므로 관련된 컨트롤을 감춘다
                nameLbl.Visibility = Visibility.Collapsed;
                nameTxt.Visibility = Visibility.Collapsed;
                // The name control is hidden for RTS, but Save still requires a non-empty name and
                // checks it for uniqueness. A fixed name, which no scheduled task may take, is
                // filled in so both checks can run.
                nameTxt.Text = "RTS";

                //화면 크기를 줄이는 코드
                this.Height = this.Height - 190.0;
                // Shrinks the layout because the hidden schedule group no longer needs room.
                pairTbl.Height = 82.0;

                // Margin is a Thickness struct, so it is copied, changed and assigned back;
                // setting Margin.Top on the property directly would not compile.
                var thick = saveBtn.Margin;
                thick.Top = thick.Top - 200.0;
                saveBtn.Margin = thick;

                thick = cancelBtn.Margin;
                thick.Top = thick.Top - 200.0;
                cancelBtn.Margin = thick;

                schdGrp.Visibility = Visibility.Collapsed;
                schdTypeLbl.Visibility = Visibility.Collapsed;
                schdIntervalRdo.Visibility = Visibility.Collapsed;
                schdWeekRdo.Visibility = Visibility.Collapsed;
                schdMonthRdo.Visibility = Visibility.Collapsed;
                schdOptionLbl.Visibility = Visibility.Collapsed;
                schdOptionCombo.Visibility = Visibility.Collapsed;
                schdStartTimeLbl.Visibility = Visibility.Collapsed;
                schdHourCombo.Visibility = Visibility.Collapsed;
                schdMinCombo.Visibility = Visibility.Collapsed;
                schdEnabledLbl.Visibility = Visibility.Collapsed;
                schdEnabledChk.Visibility = Visibility.Collapsed;
            }

            //-----------------
            //수정하는 경우에는 기존 정보를 화면에 표시하게 한다
            if (modTask != null)
            {
                // For a real-time task this replaces the fixed name set above with the stored one.
                nameTxt.Text = modTask.name;

                //Copy를 해야 폴더 삭제를 실행해도 modTask가 갱신되지 않는다
                for (int i = 0; i < modTask.folderPairs.Count(); i++)
                {
                    // Only this dialog's collection receives the pairs, so removing a row here
                    // does not remove it from modTask.folderPairs before Save.
                    folderPairs.Add(modTask.folderPairs[i]);
                }

                // Save sets schedule only for scheduled tasks and nulls it for real-time ones, so
                // a null here means there are no schedule controls to fill.
                if (modTask.schedule != null)
                {
                    switch (modTask.schedule.type)
                    {
                        case BackupTaskSchedule.TYPE_WEEK:
                            schdWeekRdo.IsChecked = true;
                            break;

                        case BackupTaskSchedule.TYPE_MONTH:
                            schdMonthRdo.IsChecked = true;
                            break;

                        default:
                            schdIntervalRdo.IsChecked = true;
                            break;
                    }

                    // The option index is set after the radio button, because the *_Checked
                    // handlers below clear the option list and reset it to index 0; setting it
                    // first would lose the stored value.
                    schdOptionCombo.SelectedIndex = modTask.schedule.convertOptionToOptionIndex();

                    schdHourCombo.SelectedIndex = modTask.schedule.startHour;
                    schdMinCombo.SelectedIndex = modTask.schedule.startMin;
                    schdEnabledChk.IsChecked = modTask.schedule.enabled;

                }
            }

        }

        private void browseLocalFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            // The text box keeps its old value when the browser is cancelled or returns a blank
            // path.
            if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(folderDlg.SelectedPath))
            {
                localFolderTxt.Text = folderDlg.SelectedPath;
            }
        }

        private void browseRemoteFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(folderDlg.SelectedPath))
            {
                remoteFolderTxt.Text = folderDlg.SelectedPath;
            }
        }

        private void addPairBtn_Click(object sender, RoutedEventArgs e)
        {
            // Caps the list at 16 pairs; with 16 already present the new pair is refused.
            if(folderPairs.Count() >= 16)
            {
                MessageBox.Show(App.getInstance().getResourceString("TXT_CAN_NOT_ADD_MORE_ITEM"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                localFolderTxt.Focus();
                return;
            }

            //-------------
            if(string.IsNullOrEmpty(localFolderTxt.Text))
            {
                MessageBox.Show(App.getInstance().getResourceString("TXT_FOLDER_EMPTY"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                localFolderTxt.Focus();
                return;
            }

            if(string.IsNullOrEmpty(remoteFolderTxt.Text))
            {
                MessageBox.Show(App.getInstance().getResourceString("TXT_FOLDER_EMPTY"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                remoteFolderTxt.Focus();
                return;
            }

            //-----
            for (int folderIndex = 0; folderIndex < folderPairs.Count(); folderIndex++)
            {
                // Compares the typed local text with each stored local text exactly, using
                // String.CompareTo (current culture, case-sensitive), so the same local folder
                // cannot appear twice.
                if(localFolderTxt.Text.CompareTo(folderPairs[folderIndex].local) == 0)
                {
                    MessageBox.Show(App.getInstance().getResourceString("TXT_FOLDER_EXIST"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                    localFolderTxt.Focus();
                    return;
                }

                // Stored remotes hold the normalized destination built below. A repeated remote is
                // allowed when the subfolder option is checked, since each pair then gets its own
                // subfolder named after its local folder.
                if(remoteFolderTxt.Text.CompareTo(folderPairs[folderIndex].remote) == 0)
                {
                    if (creRemoteFolderChk.IsChecked == false)
                    {
                        MessageBox.Show(App.getInstance().getResourceString("TXT_FOLDER_EXIST"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                        remoteFolderTxt.Focus();
                        return;
                    }
                }
            }


            //-------------
            //추가한다
            string destFolder;
            try
            {
                // Resolves relative text against the current directory and drops a trailing
                // separator, e.g. "D:\Backup\" becomes "D:\Backup", so the subfolder join below
                // does not double the separator.
                destFolder = Path.GetFullPath(remoteFolderTxt.Text).TrimEnd(Path.DirectorySeparatorChar);
            }
            catch (Exception)
            {
                //a text that is no path
                MessageBox.Show(App.getInstance().getResourceString("TXT_FOLDER_EMPTY"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                remoteFolderTxt.Focus();
                return;
            }
            // With the option checked, the destination becomes remote plus the local folder's last
            // name, e.g. local "C:\Users\Docs" and remote "D:\Backup" give "D:\Backup\Docs".
            if (creRemoteFolderChk.IsChecked == true)
            {
                string srcFolder;
                try
                {
                    // Trimming first matters: without it, "C:\Users\Docs\" would give GetFileName
                    // an empty last segment.
                    srcFolder = Path.GetFullPath(localFolderTxt.Text).TrimEnd(Path.DirectorySeparatorChar);
                }
                catch (Exception)
                {
                    MessageBox.Show(App.getInstance().getResourceString("TXT_FOLDER_EMPTY"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                    localFolderTxt.Focus();
                    return;
                }
                srcFolder = Path.GetFileName(srcFolder);

                destFolder = destFolder + Path.DirectorySeparatorChar + srcFolder;

                // The folder is created at Add time, not at Save. It stays on disk even if the
                // pair is later deleted or the dialog is cancelled.
                if(Directory.Exists(destFolder) == false)
                {
                    try
                    {
                        // Directory.CreateDirectory also creates any missing parent folders.
                        // Errors such as access denied arrive as exceptions and are reported by
                        // the catch below.
                        if(Directory.CreateDirectory(destFolder) == null)
                        {
                            MessageBox.Show(App.getInstance().getResourceString("TXT_FAIL_CREATE_FOLDER"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(App.getInstance().getResourceString("TXT_FAIL_CREATE_FOLDER"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
            }
            

            // The local side is stored as typed, while the remote side is stored as the resolved
            // destination, which may include the appended subfolder.
            folderPairs.Add(new BackupFolderPair { local = localFolderTxt.Text, remote = destFolder });
        }

            private void deletePairBtn_Click(object sender, RoutedEventArgs e)
        {
            // Index -1 means no row is selected.
            if(pairTbl.SelectedIndex < 0)
            {
                MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_SELECT_ITEM"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if(MessageBox.Show(App.getInstance().getResourceString("TXT_DELETE_ITEM?"), App.getInstance().getResourceString("WARNING"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Affects only the dialog's list; the task itself changes only when Save copies
                // this list into it.
                folderPairs.RemoveAt(pairTbl.SelectedIndex);
            }
        }

        //Collection에 변경이 일어날 때 호출되는 함수
        private void folderPairs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Validation runs in order: name present, name rules for scheduled tasks, at least one
        /// pair, then name uniqueness across both task lists. The first failure shows a message and
        /// returns without changing anything.
        /// </summary>
        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            //---------------------------------
            //이름은 RTS 설정에서는 필요없다
            //정해진 RTS를 사용하기 때문이다
            if(string.IsNullOrEmpty(nameTxt.Text))
            {
                MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_INPUT_NAME"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                nameTxt.Focus();
                return;
            }

            //a scheduled task can't take the real-time task's fixed name, nor one that can't name its batch file
            if(taskType == BackupTask.TYPE_SCHEDULED && (string.Compare(nameTxt.Text, "RTS", StringComparison.OrdinalIgnoreCase) == 0 || nameTxt.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
            {
                // Fires when a scheduled task's name equals "RTS" in any case, or contains a
                // character that Path.GetInvalidFileNameChars lists.
                MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_USE_ANOTHER_NAME"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                nameTxt.Focus();
                return;
            }

            //-------
            if(folderPairs.Count() < 1)
            {
                // A task must back up at least one folder pair.
                MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_ADD_FOLDER"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                localFolderTxt.Focus();
                return;
            }

            //-------------------------
            //이름은 RTS와 SCHD에서 모두 사용하기 때문에 모두 체크 해야한다
            //----RTS
            App app = (App)System.Windows.Application.Current;
            
            // Names must be unique across both real-time and scheduled tasks, compared without
            // case. Because a real-time task gets the name "RTS", adding a new one is refused when
            // any existing real-time task is already named "RTS".
            for(int taskIndex = 0; taskIndex < app.rtsTasks.Count(); taskIndex++)
            {
                //자신이 수정하는 녀석은 제외한다(이름을 수정 안했을 수 있으니까)
                if(taskType == BackupTask.TYPE_REALTIME && taskIndex == modTaskIndex)
                {
                    continue;
                }

                // Example: renaming to "nightly" is refused if a task named "Nightly" exists in
                // either list.
                if(string.Compare(app.rtsTasks[taskIndex].name, nameTxt.Text, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_USE_ANOTHER_NAME"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                    nameTxt.Focus();
                    return;
                }
            }

            //----SCHD
            for (int taskIndex = 0; taskIndex < app.schdTasks.Count(); taskIndex++)
            {
                //자신이 수정하는 녀석은 제외한다(이름을 수정 안했을 수 있으니까)
                if (taskType == BackupTask.TYPE_SCHEDULED && taskIndex == modTaskIndex)
                {
                    // Skips only the task being edited, and only within its own list. Keeping an
                    // unchanged name passes, while a match in the other list still blocks it.
                    continue;
                }

                if (string.Compare(app.schdTasks[taskIndex].name, nameTxt.Text, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_USE_ANOTHER_NAME"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                    nameTxt.Focus();
                    return;
                }
            }

            //-----------
            //save 한다
            BackupTask saveTask = null;

            // A new task gets its type only here; an edited task keeps its existing type.
            if (modTask == null)
            {
                saveTask = new BackupTask();
                saveTask.type = taskType;
            }
            else
            {
                // Edits happen in place, so the object MainWindow already holds is the one changed
                // and then passed to modifyTask.
                saveTask = modTask;
            }

            saveTask.name = nameTxt.Text;

            //---------------------
            //folder pairs
            saveTask.folderPairs.Clear();
            // Clearing first ensures pairs deleted in the dialog are dropped from the task.
            for (int i = 0; i < folderPairs.Count; i++)
            {
                saveTask.folderPairs.Add(folderPairs[i]);
            }

            //---------------------------
            switch (taskType)
            {
                case BackupTask.TYPE_SCHEDULED:
                    // A fresh schedule object replaces any previous one, so no old field survives
                    // an edit.
                    saveTask.schedule = new BackupTaskSchedule();

                    //type
                    int type = BackupTaskSchedule.TYPE_MINUTE;
                    // If no radio button is checked, the type stays TYPE_MINUTE.
                    if (schdIntervalRdo.IsChecked == true)
                    {
                        type = BackupTaskSchedule.TYPE_MINUTE;
                    }
                    else if (schdWeekRdo.IsChecked == true)
                    {
                        type = BackupTaskSchedule.TYPE_WEEK;
                    }
                    else if (schdMonthRdo.IsChecked == true)
                    {
                        type = BackupTaskSchedule.TYPE_MONTH;
                    }

                    saveTask.schedule.type = type;
                    // The combos hold only numeric strings, so int.Parse gets values 0..23 and
                    // 0..59 here.
                    saveTask.schedule.startHour = int.Parse(schdHourCombo.Text);
                    saveTask.schedule.startMin = int.Parse(schdMinCombo.Text);
                    // Stores the list position, whose meaning depends on the type: interval 0..6
                    // runs from 10 min to 12 hr, week 0..6 runs from Sunday to Saturday, and month
                    // index 14 is day 15.
                    saveTask.schedule.optionIndex = schdOptionCombo.SelectedIndex;
                    saveTask.schedule.enabled = (schdEnabledChk.IsChecked == true);

                    break;

                default:
                    saveTask.schedule = null;
                    break;
            } //switch end


            //---------------
            MainWindow mw = MainWindow.getInstance();

            //add
            if (modTask == null)
            {
                // MainWindow is reached through its static getInstance. The dialog closes only
                // after the call returns.
                mw.createTask(saveTask);
            }
            else //modify
            {
                mw.modifyTask(saveTask);
            }

            //------
            Close();

        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Discards all edits except remote folders already created by Add.
            Close();
        }

        //schd type(interval/week/month)가 변경될 때
        private void schdIntervalRdo_Checked(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps entries from a previously chosen type out of the list.
            // Selecting index 0 means a type change always starts at the first option.
            schdOptionCombo.Items.Clear();

            schdOptionCombo.Items.Add(App.getInstance().getResourceString("10_MIN"));
            schdOptionCombo.Items.Add(App.getInstance().getResourceString("30_MIN"));
            schdOptionCombo.Items.Add(App.getInstance().getResourceString("1_HR"));
            schdOptionCombo.Items.Add(App.getInstance().getResourceString("2_HR"));
            schdOptionCombo.Items.Add(App.getInstance().getResourceString("4_HR"));
            schdOptionCombo.Items.Add(App.getInstance().getResourceString("6_HR"));
            schdOptionCombo.Items.Add(App.getInstance().getResourceString("12_HR"));

            schdOptionCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Sunday is index 0 and Saturday is index 6, the order Save stores in optionIndex.
        /// </summary>
        private void schdWeekRdo_Checked(object sender, RoutedEventArgs e)
        {
            schdOptionCombo.Items.Clear();

            schdOptionCombo.Items.Add(App.getInstance().getResourceString("SUN"));
            schdOptionCombo.Items.Add(App.getInstance().getResourceString("MON"));
            schdOptionCombo.Items.Add(App.getInstance().getResourceString("TUE"));
            schdOptionCombo.Items.Add(App.getInstance().getResourceString("WED"));
            schdOptionCombo.Items.Add(App.getInstance().getResourceString("THU"));
            schdOptionCombo.Items.Add(App.getInstance().getResourceString("FRI"));
            schdOptionCombo.Items.Add(App.getInstance().getResourceString("SAT"));

            schdOptionCombo.SelectedIndex = 0;
        }

        private void schdMonthRdo_Checked(object sender, RoutedEventArgs e)
        {
            schdOptionCombo.Items.Clear();

            // Day d is stored at index d-1, so the first of the month is index 0 and day 31 is
            // index 30.
            for(int index = 1; index <= 31; index++)
            {
                schdOptionCombo.Items.Add(index.ToString());
            }

            schdOptionCombo.SelectedIndex = 0;
        }
    }
}
