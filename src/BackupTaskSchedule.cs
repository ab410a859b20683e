using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace WelmeLia
{
    /// <summary>
    /// When a scheduled task runs. option holds what MainWindow.timerCBF compares: the interval
    /// in minutes, the weekday (Sunday = 0) or the day of month.
    /// </summary>
    public class BackupTaskSchedule : INotifyPropertyChanged
    {
        //the order of the type radio buttons in EditTaskDlg
        public const int TYPE_MINUTE = 0;
        public const int TYPE_WEEK = 1;
        public const int TYPE_MONTH = 2;

        //the minutes of the interval options, in the order of the option list
        private static readonly int[] INTERVAL_MINUTES = { 10, 30, 60, 120, 240, 360, 720 };

        public event PropertyChangedEventHandler PropertyChanged;

        public int type;
        public int option;
        public int startHour;
        public int startMin;
        //Unix seconds of the last run, below 1 when it has not run yet
        public long lastTimeRun;

        private bool isEnabled;
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("enabled"));
                }
            }
        }

        /// <summary>
        /// The index in the option list of EditTaskDlg. Set it after type, which gives it its
        /// meaning. It is not saved, as option holds the same.
        /// </summary>
        [XmlIgnore]
        public int optionIndex
        {
            get { return convertOptionToOptionIndex(); }
            set
            {
                switch (type)
                {
                    case TYPE_MINUTE:
                        option = INTERVAL_MINUTES[value];
                        break;
                    case TYPE_MONTH:
                        option = value + 1;
                        break;
                    default:
                        option = value;
                        break;
                }
            }
        }

        public int convertOptionToOptionIndex()
        {
            switch (type)
            {
                case TYPE_MINUTE:
                    return Array.IndexOf(INTERVAL_MINUTES, option);
                case TYPE_MONTH:
                    return option - 1;
                default:
                    return option;
            }
        }

        public DayOfWeek convertWeekOption()
        {
            return (DayOfWeek)option;
        }
    }
}
