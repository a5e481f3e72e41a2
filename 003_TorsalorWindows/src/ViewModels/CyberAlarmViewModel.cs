namespace Torsalor.Windows.ViewModels
{
    using Torsalor.Utilities;
    using Torsalor.Windows.Events;
    using Torsalor.Windows.Models;
    using Torsalor.Windows.Mvvm;

    /// <summary>
    ///     The <see cref="CyberAlarmViewModel"/> class
    /// </summary>
    public sealed class CyberAlarmViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        ///     Gets the <see cref="CloseCommand"/>
        /// </summary>
        /// <value>
        ///     The <see cref="DelegateCommand"/>
        /// </value>
        public DelegateCommand CloseCommand { get; }

        /// <summary>
        ///     Gets or sets a value indicating whether the alarms of the protection are active
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether the alarms of the protection are active
        /// </value>
        public bool AlarmsActive
        {
            get => _alarmsActive;

            set => SetProperty(ref _alarmsActive, value);
        }

        private bool _alarmsActive;

        /// <summary>
        ///     Gets or sets the grade of the apex threat protection
        /// </summary>
        /// <value>
        ///     The <see cref="Grade"/> of the apex threat protection
        /// </value>
        public Grade ProtectedGrade
        {
            get => _protectedGrade;

            set => SetProperty(ref _protectedGrade, value);
        }
        private Grade _protectedGrade;

        /// <summary>
        ///     Gets or sets the label which describes the grade of the apex threat protection
        /// </summary>
        /// <value>
        ///     String value of a label which describes the grade of the apex threat protection
        /// </value>
        public string ProtectedLabel
        {
            get => _protectedLabel;

            set => SetProperty(ref _protectedLabel, value);
        }
        private string _protectedLabel;

        /// <summary>
        ///     Gets or sets the grade of the cyber alarms
        /// </summary>
        /// <value>
        ///     The <see cref="Grade"/> of the cyber alarms
        /// </value>
        public Grade AlarmsGrade
        {
            get => _alarmsGrade;

            set => SetProperty(ref _alarmsGrade, value);
        }
        private Grade _alarmsGrade;

        /// <summary>
        ///     Gets or sets the label which describes the grade of the cyber alarms
        /// </summary>
        /// <value>
        ///     String value of a label which describes the grade of the cyber alarms
        /// </value>
        public string AlarmsLabel
        {
            get => _alarmsLabel;

            set => SetProperty(ref _alarmsLabel, value);
        }
        private string _alarmsLabel;

        /// <summary>
        ///     Gets or sets the grade of the whole cyber alarm
        /// </summary>
        /// <value>
        ///     The <see cref="Grade"/> of the whole cyber alarms
        /// </value>
        public Grade CyberAlarmGrade
        {
            get => _cyberAlarmGrade;

            set => SetProperty(ref _cyberAlarmGrade, value);
        }
        private Grade _cyberAlarmGrade;

        /// <summary>
        ///     Gets or sets the label which describes the grade of the whole cyber alarm
        /// </summary>
        /// <value>
        ///     String value of a label which describes the grade of the whole cyber alarm
        /// </value>
        public string CyberAlarmLabel
        {
            get => _cyberAlarmLabel;

            set => SetProperty(ref _cyberAlarmLabel, value);
        }
        private string _cyberAlarmLabel;

        /// <summary>
        ///     Gets or sets the label of the urgent threat level field
        /// </summary>
        public string UrgentLabel
        {
            get => _urgentLabel;

            set => SetProperty(ref _urgentLabel, value);
        }
        private string _urgentLabel;

        /// <summary>
        ///     Gets or sets the label of the high threat level field
        /// </summary>
        public string HighLabel
        {
            get => _highLabel;

            set => SetProperty(ref _highLabel, value);
        }
        private string _highLabel;

        /// <summary>
        ///     Gets or sets the label of the moderate threat level field
        /// </summary>
        public string ModerateLabel
        {
            get => _moderateLabel;

            set => SetProperty(ref _moderateLabel, value);
        }
        private string _moderateLabel;

        /// <summary>
        ///     Gets or sets the label of the low threat level field
        /// </summary>
        public string LowLabel
        {
            get => _lowLabel;

            set => SetProperty(ref _lowLabel, value);
        }
        private string _lowLabel;

        /// <summary>
        ///     Gets or sets the label of the info threat level field
        /// </summary>
        public string InfoLabel
        {
            get => _infoLabel;

            set => SetProperty(ref _infoLabel, value);
        }
        private string _infoLabel;        

        #endregion

        /// <summary>
        ///     Initializes a new instance of the <see cref="CyberAlarmViewModel" /> class
        /// </summary>
        public CyberAlarmViewModel()
        {
            // Events
            Events.Get<CyberAlarmEvent>().Subscribe(OnCyberAlarmEvent);

            // Commands
            CloseCommand = new DelegateCommand(()=>
            {
                // Closing only navigates back to the main view and leaves the alarm values in
                // place.
                Events.Get<NavigateEvent>().Publish<MainViewModel>();
            });
        }

        /// <summary>
        /// Every display field is filled before navigating, so the view opens with the new values.
        /// Each event navigates again, so every alarm event brings this view to the front.
        /// </summary>
        public void OnCyberAlarmEvent(CyberAlarmModel model)
        {
            // Values are copied from the model, with no checks here. Counts are shown as plain
            // ToString text in the current culture.
            AlarmsActive = model.AlarmsActive;

            // The byte count is shown as formatted text, not as a number.
            ProtectedLabel = model.BytesProtected.FormatBytes();

            UrgentLabel = model.Urgent.ToString();
            HighLabel = model.High.ToString();
            ModerateLabel = model.Moderate.ToString();
            LowLabel = model.Low.ToString();
            InfoLabel = model.Info.ToString();            

            // Each grade is assigned next to its own label, so both reflect the same event.
            ProtectedGrade = model.ProtectedGrade;
            AlarmsLabel = model.Alarms.ToString();
            AlarmsGrade = model.AlarmsGrade;

            // The label is looked up under a key built from the grade name, "Label_Grade_" plus
            // ToString of the grade. If the lookup returns null, the bare grade name is shown
            // instead. The label is set before the grade, so anything reacting to the grade change
            // already sees the new label.
            CyberAlarmLabel = this[$"Label_Grade_{model.CyberAlarmGrade}"] ?? model.CyberAlarmGrade.ToString();
            CyberAlarmGrade = model.CyberAlarmGrade;

            // This publishes navigation even if the view is already showing.
            Events.Get<NavigateEvent>().Publish<CyberAlarmViewModel>();
        }
    }
}
