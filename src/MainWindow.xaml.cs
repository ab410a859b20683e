/*
 * Keeps the application's real-time task (at most one) and scheduled tasks (up to four) in the
 * App-held collections, shows them in three read-only grids, and saves each change through
 * AppConfig. The public createTask, modifyTask and delete methods keep three things in step: the
 * task's batch file, the collection item and the saved config. A threading timer aligned to the
 * start of each minute moves onto the UI thread and runs the scheduled tasks whose minute, weekly
 * or monthly rule matches the current time. The run checkbox starts and stops the real-time task
 * behind a click throttle, and a window hook adds an About item to the system menu and brings the
 * window forward on a custom message.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace WelmeLia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set by the constructor and returned by getInstance; stopTask reads the run checkbox
        /// through it, so it is null until the window has been constructed.
        /// </summary>
        public static MainWindow instance;
        /// <summary>
        /// Created disabled and then started with a due time that lands on the next whole minute;
        /// timerCBF shifts the due time again when a tick lands off the minute.
        /// </summary>
        private System.Threading.Timer timer;
        /// <summary>
        /// Unix seconds of the last accepted check or uncheck of the run checkbox. It starts at 0,
        /// so the first click is always far outside the throttle windows of 10 and 5 seconds.
        /// </summary>
        private long lastTimeClickRunRtsChk;
        /// <summary>
        /// A new WindowInteropHelper is built on each read; its Handle is zero until the native
        /// window exists, which is why Window_Loaded is where the menu and hook are installed.
        /// </summary>
        public IntPtr Handle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }
        /// <summary>
        /// Command id given to InsertMenu for the About entry and matched against the WM_SYSCOMMAND
        /// wParam in WndProc.
        /// </summary>
        public const int SYS_MENU_ITEM_ABOUT = 1000;
        /// <summary>
        /// Show command passed to ShowWindow so that a minimized window returns to its normal size.
        /// </summary>
        private const int SW_RESTORE = 9;

        public MainWindow()
        {
            InitializeComponent();

            //set language
            App app = (App)Application.Current;
            // Loads the language strings before any getResourceString call below, such as the
            // About menu text.
            app.importStringResource();

            //init the static object of MainWindow itself
            instance = this;

            //the scheduler ticks at the next whole minute, then each minute; the field is set before any tick
            timer = new System.Threading.Timer(timerCBF, null, Timeout.Infinite, Timeout.Infinite);
            // Example: built at 10:15:42, the first tick is due after (60 - 42) * 1000 = 18000 ms,
            // near 10:16:00, and then every 60000 ms. The milliseconds of the current second are
            // not taken off here, so the tick can land up to a second late; timerCBF realigns it.
            timer.Change((60 - DateTime.Now.Second) * 1000, 60000);

            // Each real-time task added later gets BackupTask_PropertyChanged through this
            // subscription.
            app.rtsTasks.CollectionChanged += rtsTasks_CollectionChanged;
            // All three grids are display only; rows change only through the dialogs and the
            // create, modify and delete methods.
            rtsTaskTbl.CanUserAddRows = false;
            rtsTaskTbl.CanUserDeleteRows = false;
            rtsTaskTbl.CanUserReorderColumns = false;
            rtsTaskTbl.CanUserResizeRows = false;
            rtsTaskTbl.CanUserSortColumns = false;
            rtsFolderTbl.CanUserAddRows = false;
            rtsFolderTbl.CanUserDeleteRows = false;
            rtsFolderTbl.CanUserReorderColumns = false;
            rtsFolderTbl.CanUserResizeRows = false;
            rtsFolderTbl.CanUserSortColumns = false;

            // Added or replaced scheduled tasks get their schedule's PropertyChanged handler
            // through this subscription.
            app.schdTasks.CollectionChanged += schdTasks_CollectionChanged;
            schdTaskTbl.CanUserAddRows = false;
            schdTaskTbl.CanUserDeleteRows = false;
            schdTaskTbl.CanUserReorderColumns = false;
            schdTaskTbl.CanUserResizeRows = false;
            schdTaskTbl.CanUserSortColumns = false;
        }

        /// <summary>
        /// Returns the same object as the public field, or null before the constructor has run.
        /// </summary>
        public static MainWindow getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Returns -1 for null and 0 otherwise. A scheduled task is appended to schdTasks, and any
        /// other type goes to rtsTasks. Adding to the collection first raises CollectionChanged,
        /// which hooks the task's events. The batch file is written, the config is saved, and the
        /// buttons are refreshed last, so the add button disables once the real-time slot is taken.
        /// </summary>
        public int createTask(BackupTask new_task)
        {
            if (new_task == null)
            {
                return -1;
            }
            App app = (App)Application.Current;
            switch (new_task.type)
            {
                case BackupTask.TYPE_SCHEDULED:
                    app.schdTasks.Add(new_task);
                    break;
                default:
                    app.rtsTasks.Add(new_task);
                    // Binds the folder grid straight to the new task's pairs, because the grid
                    // shows only the single real-time task.
                    rtsFolderTbl.ItemsSource = new_task.folderPairs;
                    break;
            }
            new_task.writeFfsFile();
            AppConfig.getInstance().save();

            updateBackupTaskWidgets();

            return 0;
        }

        /// <summary>
        /// Returns -1 when there is nothing to replace: no selected scheduled row, or no real-time
        /// task. A scheduled task replaces the item at the grid's current selection, so that
        /// selection must still be the row that was edited. A real-time task always replaces index
        /// 0.
        /// </summary>
        public int modifyTask(BackupTask mod_task)
        {
            if (mod_task == null)
            {
                return -1;
            }
            App app = (App)Application.Current;

            //check whether task exist
            switch (mod_task.type)
            {
                case BackupTask.TYPE_SCHEDULED:
                    if (schdTaskTbl.SelectedIndex < 0)
                    {
                        return -1;
                    }
                    break;
                default:
                    if (app.rtsTasks.Count() < 1)
                    {
                        return -1;
                    }
                    break;
            }
            //the batch file is written first, as a real-time task is restarted on it below
            mod_task.writeFfsFile();
            // Replacing an item through the indexer raises a Replace change, which
            // schdTasks_CollectionChanged uses to hook the new schedule.
            switch (mod_task.type)
            {
                case BackupTask.TYPE_SCHEDULED:
                    // The selected index was checked above, so this write stays in range as long
                    // as the selection has not moved since.
                    app.schdTasks[schdTaskTbl.SelectedIndex] = mod_task;

                    // Setting ItemsSource to null and back forces the grid to rebind and show the
                    // replaced row.
                    schdTaskTbl.ItemsSource = null;
                    schdTaskTbl.ItemsSource = app.schdTasks;
                    break;
                default:
                    //to re-run the task later in order to make sure actual content and the resource used are in sync
                    app.restartRTS = (runRtsChk.IsChecked == true);

                    //disable the RTS checkbox first to stop the running task
                    runRtsChk.IsChecked = false;
                    // When the box was checked, unchecking it above goes through
                    // runRtsChk_Unchecked to stopTask, which sees restartRTS and checks the box
                    // again. The task then restarts on the batch file written above.
                    app.rtsTasks[0] = mod_task;
                    rtsTaskTbl.ItemsSource = null;
                    rtsTaskTbl.ItemsSource = app.rtsTasks;
                    //folder pair items are removed, thus have to set item source again
                    rtsFolderTbl.ItemsSource = null;
                    rtsFolderTbl.ItemsSource = app.rtsTasks[0].folderPairs;
                    break;
            }
            AppConfig.getInstance().save();

            return 0;
        }

        /// <summary>
        /// Returns -1 when there is no real-time task, otherwise 0. Unchecking the run box first
        /// goes through the Unchecked handler to stop the task before its file and item are
        /// removed.
        /// </summary>
        public int deleteRtsTask()
        {
            App app = (App)Application.Current;
            if (app.rtsTasks.Count() < 1)
            {
                return -1;
            }

            //stop the RTS task first
            runRtsChk.IsChecked = false;

            //remove the task from app
            File.Delete(app.rtsTasks[0].getFfsFilename());
            // The filename is taken from the task before the task is removed, so the file deletion
            // has to come first.
            app.rtsTasks.RemoveAt(0);

            //remove the task from datagrid table, but the running tasks may not be stopped yet, need to restart the GUI
            rtsTaskTbl.ItemsSource = null;
            rtsTaskTbl.ItemsSource = app.rtsTasks;
            // Cleared because no real-time task remains whose folder pairs could be shown.
            rtsFolderTbl.ItemsSource = null;

            //save config data
            AppConfig.getInstance().save();

            updateBackupTaskWidgets();

            return 0;
        }

        /// <summary>
        /// The selected index picks both the file to delete and the item to remove; with no
        /// selection it returns -1.
        /// </summary>
        public int deleteSchdTask()
        {
            if (schdTaskTbl.SelectedIndex < 0)
            {
                return -1;
            }
            App app = (App)Application.Current;

            //remove the task from app
            File.Delete(app.schdTasks[schdTaskTbl.SelectedIndex].getFfsFilename());
            app.schdTasks.RemoveAt(schdTaskTbl.SelectedIndex);

            //remove the task from datagrid table, but the running tasks may not be stopped yet, need to restart the GUI
            schdTaskTbl.ItemsSource = null;
            schdTaskTbl.ItemsSource = app.schdTasks;

            //save config data
            AppConfig.getInstance().save();
            
            updateBackupTaskWidgets();

            return 0;
        }

        /// <summary>
        /// Returns -1 for null, otherwise whatever App.runTask returns.
        /// </summary>
        public int runTask(BackupTask task)
        {
            if (task == null)
            {
                return -1;
            }
            App app = (App)Application.Current;
            return app.runTask(task);
        }

        /// <summary>
        /// Acts only on a real-time task that has an rtsProcess. Any exception from stopping or
        /// restarting is swallowed, and 0 is returned for every non-null task.
        /// </summary>
        public int stopTask(BackupTask task)
        {
            if (task == null)
            {
                return -1;
            }
            try
            {
                if (task.type == BackupTask.TYPE_REALTIME && task.rtsProcess != null)
                {
                    App app = (App)Application.Current;
                    app.stopTask(task);

                    //restart the task if needed
                    if (app.restartRTS == true && instance.runRtsChk.IsChecked == false)
                    {
                        app.restartRTS = false;
                        instance.runRtsChk.IsChecked = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            
            return 0;
        }

        /// <summary>
        /// Runs on a thread-pool thread each minute. When it is off the UI thread it re-posts
        /// itself and returns, so the task checks and the timer realignment below run on the UI
        /// thread.
        /// </summary>
        private void timerCBF(Object state)
        {
            //the task lists and the config are changed on the UI thread, so the tick runs there too
            if (Dispatcher.CheckAccess() == false)
            {
                Dispatcher.BeginInvoke(new Action(() => timerCBF(state)));
                return;
            }
            // Read once, so every task in this pass is compared against the same minute.
            DateTime now_time = DateTime.Now;
            App app = (App)Application.Current;
            for (int i=0; i<app.schdTasks.Count(); i++)
            {
                BackupTask task = app.schdTasks[i];
                if (task == null)
                {
                    continue;
                }
                if (task.schedule == null)
                {
                    continue;
                }
                if (task.schedule.enabled == false)
                {
                    continue;
                }
                switch (task.schedule.type)
                {
                    // The first run waits for the start hour and minute. After that the task
                    // repeats every option minutes, counted from lastTimeRun. A value of 0 means
                    // it has not run yet, which BackupTaskSchedule_PropertyChanged also sets when
                    // the schedule is toggled.
                    case BackupTaskSchedule.TYPE_MINUTE:
                        {
                            if (task.schedule.lastTimeRun < 1)
                            {
                                if (now_time.Hour != task.schedule.startHour || now_time.Minute != task.schedule.startMin)
                                {
                                    continue;
                                }
                                runTask(task);
                                task.schedule.lastTimeRun = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                                AppConfig.getInstance().save();
                            }
                            else
                            {
                                if (task.schedule.option <= 0)
                                {//although all setting saved in configure file as int and convert to string only when read, this is still a protection on the value of an operator
                                    continue;
                                }
                                // Example: with option 30 and lastTimeRun 1000, the task is
                                // skipped until the current Unix time reaches 1000 + 1800 = 2800.
                                if (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - task.schedule.lastTimeRun < (task.schedule.option * 60))
                                {
                                    continue;
                                }

                                runTask(task);
                                task.schedule.lastTimeRun = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                                AppConfig.getInstance().save();
                            }
                            break;
                        }
                    case BackupTaskSchedule.TYPE_WEEK:
                        // convertWeekOption turns the stored option into a DayOfWeek. The day,
                        // hour and minute must all match the tick's time. lastTimeRun is recorded,
                        // but weekly and monthly rules do not read it.
                        if (now_time.DayOfWeek != task.schedule.convertWeekOption() || now_time.Hour != task.schedule.startHour || now_time.Minute != task.schedule.startMin)
                        {
                            continue;
                        }
                        runTask(task);
                        task.schedule.lastTimeRun = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                        AppConfig.getInstance().save();
                        break;
                    case BackupTaskSchedule.TYPE_MONTH:
                        // option is compared with the day of the month; for example, 31 matches
                        // only in months that have a 31st day.
                        if (now_time.Day != task.schedule.option || now_time.Hour != task.schedule.startHour || now_time.Minute != task.schedule.startMin)
                        {
                            continue;
                        }
                        runTask(task);
                        task.schedule.lastTimeRun = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                        AppConfig.getInstance().save();
                        break;
                }
            }

            //suspend the timer to adjust interval within 1 minutes, otherwise the interval will be 1 minute all the time. Don't change interval before 0 second.
            bool set_timer = false;
            // Example: a tick at 10:16:00.050 has second 0 and 50 ms, within 100 ms, so the period
            // stays as it is. A tick at 10:16:01.300 sets a due time of (60 - 1) * 1000 - 300 =
            // 58700 ms, which lands on 10:17:00.000.
            if (now_time.Second == 0)
            {
                if (now_time.Millisecond > 100)
                {
                    set_timer = true;
                }
            }
            else
            {
                set_timer = true;
            }

            if (set_timer == true)
            {
                DateTime current_time = DateTime.Now;
                // The time is read again after the tasks have run, so the time they took is part
                // of the new due time.
                timer.Change((60 - current_time.Second) * 1000 - current_time.Millisecond, 60000);
            }
        }

        /// <summary>
        /// Static hook on the window's message loop. It opens the About dialog for the added
        /// system-menu command, which marks the message handled. On the custom show message it
        /// shows, restores and raises the main window. It always returns zero.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WinApiUtil.WM_SYSCOMMAND)
            {
                int menu_cmd = wParam.ToInt32();
                if (menu_cmd == SYS_MENU_ITEM_ABOUT)//responds to a menu item click with ID SYS_MENU_ITEM_ABOUT
                {
                    AboutDlg about_dlg = new AboutDlg();
                    about_dlg.ShowDialog();
                    handled = true;
                }
            }
            else if (msg == WinApiUtil.WM_SHOWWELMELIA)
            {
                App app = (App)Application.Current;
                // Shows the window first, because Window_Closing and Window_Loaded hide it, and
                // ShowWindow then restores it from the minimized state.
                app.mainWindow.Show();

                //restore window
                WinApiUtil.ShowWindow(new WindowInteropHelper(app.mainWindow).Handle, SW_RESTORE);

                //toggle the topmost flag in order to bring the main window to the front
                bool old_topmost = app.mainWindow.Topmost;
                // Setting Topmost to true and back to its old value raises the window above the
                // others without leaving it pinned on top.
                app.mainWindow.Topmost = true;
                app.mainWindow.Topmost = old_topmost;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The real-time add button is enabled only while there is no task, and modify and delete
        /// only while there is one. The scheduled add button is enabled below four tasks, and
        /// modify and delete for one to four tasks. It always returns 0.
        /// </summary>
        private int updateBackupTaskWidgets()
        {
            App app = (App)Application.Current;

            if (app.rtsTasks.Count() == 0)
            {
                addRtsTaskBtn.IsEnabled = true;
                modRtsTaskBtn.IsEnabled = false;
                delRtsTaskBtn.IsEnabled = false;
            }
            else
            {
                addRtsTaskBtn.IsEnabled = false;
                modRtsTaskBtn.IsEnabled = true;
                delRtsTaskBtn.IsEnabled = true;
            }

            if (app.schdTasks.Count() >= 0 && app.schdTasks.Count() < 4)
            {
                addSchdTaskBtn.IsEnabled = true;
            }
            else
            {
                addSchdTaskBtn.IsEnabled = false;
            }
            if (app.schdTasks.Count() > 0 && app.schdTasks.Count() <= 4)
            {
                modSchdTaskBtn.IsEnabled = true;
                delSchdTaskBtn.IsEnabled = true;
            }
            else if (app.schdTasks.Count() == 0)
            {
                modSchdTaskBtn.IsEnabled = false;
                delSchdTaskBtn.IsEnabled = false;
            }

            return 0;
        }

        /// <summary>
        /// Runs once the native window exists, so Handle is valid for the menu insertion and the
        /// hook. It fills the checkboxes and grids from App state before refreshing the buttons.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;

            //run at logon or not?
            if (app.runAtLogin == true)
            {
                runAtLoginChk.IsChecked = true;
            }
            else
            {
                runAtLoginChk.IsChecked = false;
            }

            //refresh data in list and checkbox
            rtsTaskTbl.ItemsSource = app.rtsTasks;
            if (app.rtsTasks.Count() > 0)
            {
                rtsFolderTbl.ItemsSource = app.rtsTasks[0].folderPairs;
                // The checkbox mirrors the saved running flag of the only real-time task.
                runRtsChk.IsChecked = app.rtsTasks[0].running;
            }

            schdTaskTbl.ItemsSource = app.schdTasks;

            updateBackupTaskWidgets();

            //plugin the handler
            WinApiUtil.InsertMenu(WinApiUtil.GetSystemMenu(this.Handle, false), 5, WinApiUtil.MF_BYPOSITION | WinApiUtil.MF_STRING, SYS_MENU_ITEM_ABOUT, App.getInstance().getResourceString("About"));
            HwndSource source = HwndSource.FromHwnd(this.Handle);
            // Routes this window's native messages, including system-menu commands and the custom
            // show message, to WndProc.
            source.AddHook(WndProc);

            //start the GUI in hiding mode
            if (app.mainWindowHidden)
            {
                app.mainWindowHidden = false;
                Hide();
            }
        }

        /// <summary>
        /// Cancelling the close keeps the window, its hook and the scheduler timer alive, so
        /// scheduled tasks keep running while it is hidden.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //don't close the main window, just hide it
            e.Cancel = true;
            Hide();
        }

        /// <summary>
        /// Posting queues the message to this window, and WndProc handles it the same way as one
        /// sent from outside.
        /// </summary>
        private void notifyIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            //show and restore the window as a second start does
            WinApiUtil.PostMessage(Handle, WinApiUtil.WM_SHOWWELMELIA, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// A minimized window leaves the taskbar and a restored one returns to it; Maximized
        /// changes nothing.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            switch (WindowState)
            {
                case WindowState.Normal:
                    ShowInTaskbar = true;
                    break;
                case WindowState.Minimized:
                    ShowInTaskbar = false;
                    break;
            }
        }

        /// <summary>
        /// Only Add is handled. Add appends, so the last item is the new task that needs the
        /// handler.
        /// </summary>
        private void rtsTasks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                App app = (App)Application.Current;
                app.rtsTasks[app.rtsTasks.Count() - 1].PropertyChanged += BackupTask_PropertyChanged;
            }
        }

        /// <summary>
        /// Only the first new item is hooked, and it is cast to BackupTask; a task without a
        /// schedule gets no handler.
        /// </summary>
        private void schdTasks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A modified task replaces its item and comes with a new schedule, which needs the
            // handler too.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                BackupTask task = (BackupTask)e.NewItems[0];
                if (task.schedule != null)
                {
                    task.schedule.PropertyChanged += BackupTaskSchedule_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Only one real-time task is allowed, so a second add shows an error. The dialog is modal,
        /// and any exception from it is swallowed.
        /// </summary>
        private void addRtsTaskBtn_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;

            //only one task is allowed for the realtime sync task
            if (app.rtsTasks.Count() >= 1)
            {
                System.Windows.MessageBox.Show(App.getInstance().getResourceString("TXT_CAN_NOT_ADD_MORE_ITEM"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            try
            {
                EditTaskDlg dlg = new EditTaskDlg();
                dlg.taskType = BackupTask.TYPE_REALTIME;
                dlg.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Index 0 and the task itself are given to the dialog, since the real-time task always
        /// lives at index 0.
        /// </summary>
        private void modRtsTaskBtn_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            if (app.rtsTasks.Count() < 1)
            {
                System.Windows.MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_ADD_RTS_TASK_FIRST"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            try
            {
                EditTaskDlg dlg = new EditTaskDlg();
                dlg.taskType = BackupTask.TYPE_REALTIME;
                dlg.modTaskIndex = 0;
                dlg.modTask = app.rtsTasks[0];
                dlg.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks for confirmation, and only Yes calls deleteRtsTask; exceptions are swallowed.
        /// </summary>
        private void delRtsTaskBtn_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            if (app.rtsTasks.Count() < 1)
            {
                System.Windows.MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_ADD_RTS_TASK_FIRST"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            try
            {
                var dr = System.Windows.MessageBox.Show(App.getInstance().getResourceString("TXT_DELETE_ITEM?"), App.getInstance().getResourceString("WARNING"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (dr == MessageBoxResult.Yes)//selected Yes in the MessageBox
                {
                    deleteRtsTask();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Toggles the selected task: a running one is stopped and any other is started. The config
        /// is saved afterwards either way.
        /// </summary>
        private void rtsTaskTbl_runningChecked(object sender, RoutedEventArgs e)
        {
            //ensure that the running property only affects the clicked item
            if (rtsTaskTbl.SelectedIndex < 0)
            {
                return;
            }
            App app = (App)Application.Current;
            BackupTask task = app.rtsTasks[rtsTaskTbl.SelectedIndex];
            if (task.running)//stop
            {
                stopTask(task);
            }
            else//resume
            {
                runTask(task);
            }
            AppConfig.getInstance().save();
        }

        /// <summary>
        /// The limit of four matches the add-button rule in updateBackupTaskWidgets.
        /// </summary>
        private void addSchdTaskBtn_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            if (app.schdTasks.Count() >= 4)
            {
                System.Windows.MessageBox.Show(App.getInstance().getResourceString("TXT_CAN_NOT_ADD_MORE_ITEM"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            try
            {
                EditTaskDlg dlg = new EditTaskDlg();
                dlg.taskType = BackupTask.TYPE_SCHEDULED;
                dlg.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Without a selection it shows an error and returns focus to the grid so a row can be
        /// picked; otherwise the dialog gets the selected index and task.
        /// </summary>
        private void modSchdTaskBtn_Click(object sender, RoutedEventArgs e)
        {
            if (schdTaskTbl.SelectedIndex < 0)
            {
                System.Windows.MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_SELECT_ITEM"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                schdTaskTbl.Focus();
                return;
            }
            try
            {
                EditTaskDlg dlg = new EditTaskDlg();
                dlg.taskType = BackupTask.TYPE_SCHEDULED;

                App app = (App)Application.Current;
                //assign the modifying task object to the dialog
                dlg.modTaskIndex = schdTaskTbl.SelectedIndex;
                dlg.modTask = app.schdTasks[schdTaskTbl.SelectedIndex];
                dlg.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same selection check as modify; only a Yes in the confirmation calls deleteSchdTask,
        /// which uses the same selected index.
        /// </summary>
        private void delSchdTaskBtn_Click(object sender, RoutedEventArgs e)
        {
            if (schdTaskTbl.SelectedIndex < 0)
            {
                System.Windows.MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_SELECT_ITEM"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                schdTaskTbl.Focus();
                return;
            }
            try
            {
                var dr = System.Windows.MessageBox.Show(App.getInstance().getResourceString("TXT_DELETE_ITEM?"), App.getInstance().getResourceString("WARNING"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (dr == MessageBoxResult.Yes)//selected Yes in the MessageBox
                {
                    deleteSchdTask();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Reacts only to "running". It acts on the grid's selected real-time task rather than on
        /// the sender, and returns when no row is selected.
        /// </summary>
        private void BackupTask_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "running")
            {
                if (rtsTaskTbl.SelectedIndex < 0)
                {
                    return;
                }
                App app = (App)Application.Current;
                BackupTask task = app.rtsTasks[rtsTaskTbl.SelectedIndex];
                if (task == null)
                {
                    return;
                }
                if (task.running)
                {
                    runTask(task);
                }
                else
                {
                    stopTask(task);
                }
                AppConfig.getInstance().save();
            }
        }

        /// <summary>
        /// Any change to "enabled" resets lastTimeRun to 0. Example: a 30-minute schedule with a
        /// 09:00 start that is re-enabled at 14:10 waits until the next 09:00 for its first run.
        /// </summary>
        private void BackupTaskSchedule_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "enabled")
            {
                BackupTaskSchedule schedule = (BackupTaskSchedule)sender;
                if (schedule != null)
                {
                    schedule.lastTimeRun = 0;
                }
                AppConfig.getInstance().save();
            }
        }

        /// <summary>
        /// Accepted only 10 seconds or more after the last accepted click. Example: last accepted
        /// at t=100 and checked at t=105 gives 5 &lt; 10, so a wait message appears and the box is
        /// set back. On success it starts task 0, records the time, saves and returns before the
        /// revert below.
        /// </summary>
        private void runRtsChk_Checked(object sender, RoutedEventArgs e)
        {
            //in case one could clicked it too many times, which may cause a crash
            long time_stamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if ((time_stamp - lastTimeClickRunRtsChk) < 10)
            {
                System.Windows.MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_WAIT"), App.getInstance().getResourceString("INFO"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                App app = (App)Application.Current;
                if (app.rtsTasks.Count() < 1)
                {
                    System.Windows.MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_ADD_RTS_TASK_FIRST"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    BackupTask task = app.rtsTasks[0];
                    if (task != null)
                    {
                        runTask(task);
                        task.running = true;
                        lastTimeClickRunRtsChk = time_stamp;
                        AppConfig.getInstance().save();
                        return;
                    }
                }
            }

            //in case the checked changed by mistake, cancel such change
            runRtsChk.Unchecked -= runRtsChk_Unchecked;
            runRtsChk.IsChecked = false;
            runRtsChk.Unchecked += runRtsChk_Unchecked;
        }

        /// <summary>
        /// Uses a 5-second throttle. On success it stops task 0; otherwise the box is checked again
        /// below, with the Checked handler detached so the task is not started.
        /// </summary>
        private void runRtsChk_Unchecked(object sender, RoutedEventArgs e)
        {
            //in case one could clicked it too many times, which may cause a crash
            long time_stamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if ((time_stamp - lastTimeClickRunRtsChk) < 5)
            {
                System.Windows.MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_WAIT"), App.getInstance().getResourceString("INFO"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                App app = (App)Application.Current;
                if (app.rtsTasks.Count() < 1)
                {
                    System.Windows.MessageBox.Show(App.getInstance().getResourceString("TXT_PLS_ADD_RTS_TASK_FIRST"), App.getInstance().getResourceString("ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    BackupTask task = app.rtsTasks[0];
                    if (task != null)
                    {
                        stopTask(task);
                        //stopTask checks the box again when it restarts a modified task
                        task.running = (runRtsChk.IsChecked == true);
                        // The accepted time is stored after stopTask, so a restart that stopTask
                        // triggers is throttled against the previous accepted click.
                        lastTimeClickRunRtsChk = time_stamp;
                        AppConfig.getInstance().save();
                        return;
                    }
                }
            }

            //in case the checked changed by mistake, cancel such change
            runRtsChk.Checked -= runRtsChk_Checked;
            runRtsChk.IsChecked = true;
            runRtsChk.Checked += runRtsChk_Checked;
        }

        /// <summary>
        /// Writes a value under the current user's Run key. The value is the quoted path of the
        /// running executable followed by "-ls"; the quotes keep a path that contains spaces as one
        /// argument.
        /// </summary>
        private void runAtLoginChk_Checked(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            app.runAtLogin = true;

            //add the app to startup apps at logon
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                string path = Process.GetCurrentProcess().MainModule.FileName;
                key.SetValue("WelmeLia", "\"" + path + "\" -ls");
            }
            AppConfig.getInstance().save();
        }

        private void runAtLoginChk_Unchecked(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            app.runAtLogin = false;

            //remove the task from startup apps at logon
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                // Passing false makes DeleteValue do nothing when the value is already absent,
                // instead of throwing.
                key.DeleteValue("WelmeLia", false);
            }
            AppConfig.getInstance().save();
        }
    }
}
