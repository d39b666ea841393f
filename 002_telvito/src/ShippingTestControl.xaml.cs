/*
 * Lets the user pick one of ten session slots, keyed "0" to "9", from the sessions collection of
 * the assigned sipping object, and exposes the chosen session's title, key, enable flag and script
 * for binding, with the control as its own DataContext. Toggle buttons tb0 to tb9 act as one
 * exclusive group. Checking any of them, directly or through a Select command or Prev/Next, leads
 * to ToggleButton_Checked, which finds or creates the session for that key and makes it the active
 * one. IsEditing switches between two modes. In edit mode every slot is selectable and the name
 * and script boxes are enabled. In run mode, slot availability comes from the sessions and the
 * keyboard bindings are active. Sipping must be set before any slot is checked or any slot state
 * is read, because those paths dereference it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace telvito
{
    /// <summary>
    /// ShippingTest.xaml の相互作用ロジック
    /// </summary>
    public partial class ShippingTestControl : UserControl, INotifyPropertyChanged
    {
        #region public static readonly field
        /// <summary>
        /// Each SelectN command for 0 to 9 checks toggle button tbN when run, and is executable
        /// only while the matching IsEnabledN property is true.
        /// </summary>
        public static readonly ICommand Select0Command = new RoutedCommand();
        public static readonly ICommand Select1Command = new RoutedCommand();
        public static readonly ICommand Select2Command = new RoutedCommand();
        public static readonly ICommand Select3Command = new RoutedCommand();
        public static readonly ICommand Select4Command = new RoutedCommand();
        public static readonly ICommand Select5Command = new RoutedCommand();
        public static readonly ICommand Select6Command = new RoutedCommand();
        public static readonly ICommand Select7Command = new RoutedCommand();
        public static readonly ICommand Select8Command = new RoutedCommand();
        public static readonly ICommand Select9Command = new RoutedCommand();
        public static readonly ICommand Select10Command = new RoutedCommand();
        /// <summary>
        /// Start and Pause always report executable. Prev and Next move the selection to the
        /// previous or next enabled button.
        /// </summary>
        public static readonly ICommand SelectStartCommand = new RoutedCommand();
        public static readonly ICommand SelectPauseCommand = new RoutedCommand();
        public static readonly ICommand SelectPrevCommand = new RoutedCommand();
        public static readonly ICommand SelectNextCommand = new RoutedCommand();
        #endregion
        public ShippingTestControl()
        {
            InitializeComponent();
            Loaded += ShippingTestControl_Loaded;
            // Snapshot of the input bindings present right after InitializeComponent. IsEditing
            // clears InputBindings on every change and re-adds only this snapshot when leaving
            // edit mode, so the copy has to be taken here, before any mode switch.
            runInputBindingCollection.AddRange(InputBindings);
        }
        private void ShippingTestControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Bindings resolve against this control's own properties, and only once it has loaded.
            DataContext = this;
        }
        /// <summary>
        /// Holds the run-mode input bindings. Nothing in this class changes it after construction.
        /// </summary>
        private InputBindingCollection runInputBindingCollection = new InputBindingCollection();
        /// <summary>
        /// Setting IsChecked raises the button's Checked event. The actual selection work happens
        /// in ToggleButton_Checked, not here.
        /// </summary>
        private void ExecutedSelect0Command(object sender, ExecutedRoutedEventArgs e) { tb0.IsChecked = true; }
        private void ExecutedSelect1Command(object sender, ExecutedRoutedEventArgs e) { tb1.IsChecked = true; }
        private void ExecutedSelect2Command(object sender, ExecutedRoutedEventArgs e) { tb2.IsChecked = true; }
        private void ExecutedSelect3Command(object sender, ExecutedRoutedEventArgs e) { tb3.IsChecked = true; }
        private void ExecutedSelect4Command(object sender, ExecutedRoutedEventArgs e) { tb4.IsChecked = true; }
        private void ExecutedSelect5Command(object sender, ExecutedRoutedEventArgs e) { tb5.IsChecked = true; }
        private void ExecutedSelect6Command(object sender, ExecutedRoutedEventArgs e) { tb6.IsChecked = true; }
        private void ExecutedSelect7Command(object sender, ExecutedRoutedEventArgs e) { tb7.IsChecked = true; }
        private void ExecutedSelect8Command(object sender, ExecutedRoutedEventArgs e) { tb8.IsChecked = true; }
        private void ExecutedSelect9Command(object sender, ExecutedRoutedEventArgs e) { tb9.IsChecked = true; }
        /// <summary>
        /// Availability tracks IsEnabledN. UpdateView calls
        /// CommandManager.InvalidateRequerySuggested so WPF re-queries these handlers after a
        /// change.
        /// </summary>
        private void CanExecuteSelect0Command(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = IsEnabled0; }
        private void CanExecuteSelect1Command(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = IsEnabled1; }
        private void CanExecuteSelect2Command(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = IsEnabled2; }
        private void CanExecuteSelect3Command(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = IsEnabled3; }
        private void CanExecuteSelect4Command(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = IsEnabled4; }
        private void CanExecuteSelect5Command(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = IsEnabled5; }
        private void CanExecuteSelect6Command(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = IsEnabled6; }
        private void CanExecuteSelect7Command(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = IsEnabled7; }
        private void CanExecuteSelect8Command(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = IsEnabled8; }
        private void CanExecuteSelect9Command(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = IsEnabled9; }

        private void ExecutedSelectStartCommand(object sender, ExecutedRoutedEventArgs e) { }
        private void ExecutedSelectPauseCommand(object sender, ExecutedRoutedEventArgs e) { }
        private void ExecutedSelectPrevCommand(object sender, ExecutedRoutedEventArgs e) { ActiveSetionPrev(); }
        private void ExecutedSelectNextCommand(object sender, ExecutedRoutedEventArgs e) { ActiveSetionNext(); }
        private void CanExecuteSelectStartCommand(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = true; }
        private void CanExecuteSelectPauseCommand(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = true; }
        private void CanExecuteSelectPrevCommand(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = true; }
        private void CanExecuteSelectNextCommand(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = true; }
        /// <summary>
        /// Buttons are ordered by key as 1 to 9, then 0. The button for key k sits at index k-1,
        /// and key "0" sits at index 9, acting as slot 10 when wrapping. A new array is built on
        /// every read.
        /// </summary>
        private ToggleButton[] ToggleButtonLists
        {
            get
            {
                return new ToggleButton[] { tb1, tb2, tb3, tb4, tb5, tb6, tb7, tb8, tb9, tb0 };
            }
        }
        /// <summary>
        /// Re-entrancy guard. Unchecking and checking buttons inside the handler raises Checked
        /// again, and those nested calls must return at once instead of redoing the selection.
        /// </summary>
        private bool toggleButtonUpdateing = false;
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            if (toggleButtonUpdateing)
                return;

            toggleButtonUpdateing = true;

            var tb = sender as ToggleButton;
            if (tb == null)
                return;

            // Unchecking every button and then re-checking the sender makes the ten buttons behave
            // as one exclusive group.
            foreach (var t in ToggleButtonLists)
                t.IsChecked = false;
            tb.IsChecked = true;

            // The key is the third character of the button's name, so "tb7" gives "7". Buttons
            // therefore have to keep the tbN naming.
            var key = tb.Name.Substring(2, 1);
            // A slot with no stored session gets a new one with that key, added to the sessions
            // collection. Selecting a slot is thus enough to create it.
            var setion = Sipping.sessions.GetSession(key);
            if (setion == null)
            {
                setion = new sippingSessionsSession();
                setion.key = key;
                Sipping.sessions.Add(setion);
            }
            ActiveSetion = setion;

            toggleButtonUpdateing = false;
        }
        /// <summary>
        /// Setting this raises change notifications for ActiveSetionTitle, ActiveSetionKey,
        /// ActiveSetionEnable and ActiveSetionScript, so bound editors reload from the newly chosen
        /// session.
        /// </summary>
        private sippingSessionsSession ActiveSetion
        {
            get { return activeSetion; }
            set
            {
                activeSetion = value;
                NotifyPropertyChanged("ActiveSetionTitle");
                NotifyPropertyChanged("ActiveSetionKey");
                NotifyPropertyChanged("ActiveSetionEnable");
                NotifyPropertyChanged("ActiveSetionScript");
            }
        }
        /// <summary>
        /// Backing fields. activeSetion stays null until a slot is first selected or a new Sipping
        /// is assigned, and sipping stays null until the Sipping property is set.
        /// </summary>
        sippingSessionsSession activeSetion = null;
        sipping sipping = null;
        private void ActiveSetionPrev()
        {
            // With nothing selected, both Prev and Next start at slot 1 by checking tb1, which
            // then goes through ToggleButton_Checked.
            if (ActiveSetion == null)
            {
                tb1.IsChecked = true;
                return;
            }

            // index is the list position of the current key. The loop tries the nine other buttons
            // backwards, adding 10 when it drops below 0. Key "3" gives index 2 and tries 1 (tb2)
            // first. Key "0" gives -1 and tries -2+10 = 8 (tb9) first. Key "1" tries -1+10 = 9
            // (tb0) first. If no other button is enabled, the selection stays where it is.
            var index = Convert.ToInt32(ActiveSetion.key) - 1;
            for (int i = 1; i < 10; ++i )
            {
                int t_index = index - i;
                t_index = t_index < 0 ? t_index + 10 : t_index;
                if (ToggleButtonLists[t_index].IsEnabled)
                {
                    ToggleButtonLists[t_index].IsChecked = true;
                    return;
                }
            }
        }
        private void ActiveSetionNext()
        {
            if (ActiveSetion == null)
            {
                tb1.IsChecked = true;
                return;
            }

            // The key itself, not key-1, is used as the start, which lands on the button after the
            // current one. Key "5" starts at index 5 (tb6), key "9" at 9 (tb0), and key "0" at 0
            // (tb1). All ten steps run, so the last one reaches the current button again. If none
            // is enabled, nothing changes.
            var index = Convert.ToInt32(ActiveSetion.key);
            for (int i = 0; i < 10; ++i)
            {
                int t_index = i + index;
                t_index = t_index >= 10 ? t_index - 10 : t_index;
                if (ToggleButtonLists[t_index].IsEnabled)
                {
                    ToggleButtonLists[t_index].IsChecked = true;
                    return;
                }
            }
        }
        /// <summary>
        /// Re-announces every slot's availability and title, enables the name and script boxes only
        /// in edit mode, and asks WPF to re-run every command's CanExecute so the Select commands
        /// follow the new IsEnabledN values.
        /// </summary>
        private void UpdateView()
        {
            UpdateActionButton();

            textboxName.IsEnabled = IsEditing;
            textboxScript.IsEnabled = IsEditing;

            System.Windows.Input.CommandManager.InvalidateRequerySuggested();

        }
        /// <summary>
        /// The IsEnabledN and SetionTitleN getters keep no cache. Raising their names here is how
        /// bindings pick up changes in the sessions.
        /// </summary>
        private void UpdateActionButton()
        {
            NotifyPropertyChanged("IsEnabled1");
            NotifyPropertyChanged("IsEnabled2");
            NotifyPropertyChanged("IsEnabled3");
            NotifyPropertyChanged("IsEnabled4");
            NotifyPropertyChanged("IsEnabled5");
            NotifyPropertyChanged("IsEnabled6");
            NotifyPropertyChanged("IsEnabled7");
            NotifyPropertyChanged("IsEnabled8");
            NotifyPropertyChanged("IsEnabled9");
            NotifyPropertyChanged("IsEnabled0");
            NotifyPropertyChanged("SetionTitle1");
            NotifyPropertyChanged("SetionTitle2");
            NotifyPropertyChanged("SetionTitle3");
            NotifyPropertyChanged("SetionTitle4");
            NotifyPropertyChanged("SetionTitle5");
            NotifyPropertyChanged("SetionTitle6");
            NotifyPropertyChanged("SetionTitle7");
            NotifyPropertyChanged("SetionTitle8");
            NotifyPropertyChanged("SetionTitle9");
            NotifyPropertyChanged("SetionTitle0");
        }
        #region NotifyPropertyChanged property
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only when a handler is attached. The names passed must match property names
        /// exactly, or bound controls will not refresh.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
        #region ActiveSetionTitle ActiveSetionEnable ActiveSetionScript property
        /// <summary>
        /// All ActiveSetion* properties read and write the active session directly. With nothing
        /// selected they return an empty string or false, and writes are ignored.
        /// </summary>
        public string ActiveSetionTitle
        {
            get
            {
                if (ActiveSetion == null)
                    return "";
                return ActiveSetion.name;
            }
            set
            {
                if (ActiveSetion == null)
                    return;
                ActiveSetion.name = value;
                // Renaming refreshes the whole view, so SetionTitle bindings are re-read after the
                // name changes.
                UpdateView();
            }
        }
        public string ActiveSetionKey
        {
            get
            {
                if (ActiveSetion == null)
                    return "";
                return ActiveSetion.key;
            }
        }
        public bool ActiveSetionEnable
        {
            get
            {
                if (ActiveSetion == null)
                    return false;
                return ActiveSetion.enable;
            }
            set
            {
                if (ActiveSetion != null)
                    ActiveSetion.enable = value;
            }
        }
        public string ActiveSetionScript
        {
            get
            {
                if (ActiveSetion == null)
                    return "";
                return ActiveSetion.value;
            }
            set
            {
                if (ActiveSetion == null)
                    return;
                ActiveSetion.value = value;
            }
        }
        #endregion
        #region EditingVisibility property
        /// <summary>
        /// Derived from isEditing. The IsEditing setter raises this property's change notification.
        /// </summary>
        public Visibility EditingVisibility
        {
            get
            {
                return isEditing ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion
        #region IsEnabled property
        /// <summary>
        /// In edit mode every slot is available, so empty slots can be selected and filled in. In
        /// run mode, availability is IsKeyEnable for the slot's key, which needs Sipping to be set.
        /// </summary>
        public bool IsEnabled1
        {
            get
            {
                if (isEditing)
                    return true;
                return Sipping.sessions.IsKeyEnable("1");
            }
        }
        public bool IsEnabled2
        {
            get
            {
                if (isEditing)
                    return true;
                return Sipping.sessions.IsKeyEnable("2");
            }
        }
        public bool IsEnabled3
        {
            get
            {
                if (isEditing)
                    return true;
                return Sipping.sessions.IsKeyEnable("3");
            }
        }
        public bool IsEnabled4
        {
            get
            {
                if (isEditing)
                    return true;
                return Sipping.sessions.IsKeyEnable("4");
            }
        }
        public bool IsEnabled5
        {
            get
            {
                if (isEditing)
                    return true;
                return Sipping.sessions.IsKeyEnable("5");
            }
        }
        public bool IsEnabled6
        {
            get
            {
                if (isEditing)
                    return true;
                return Sipping.sessions.IsKeyEnable("6");
            }
        }
        public bool IsEnabled7
        {
            get
            {
                if (isEditing)
                    return true;
                return Sipping.sessions.IsKeyEnable("7");
            }
        }
        public bool IsEnabled8
        {
            get
            {
                if (isEditing)
                    return true;
                return Sipping.sessions.IsKeyEnable("8");
            }
        }
        public bool IsEnabled9
        {
            get
            {
                if (isEditing)
                    return true;
                return Sipping.sessions.IsKeyEnable("9");
            }
        }
        public bool IsEnabled0
        {
            get
            {
                if (isEditing)
                    return true;
                return Sipping.sessions.IsKeyEnable("0");
            }
        }
        #endregion
        #region SetionTitle property
        /// <summary>
        /// Each title is GetTitle for that slot's key. It is re-read whenever UpdateActionButton
        /// raises its notification.
        /// </summary>
        public string SetionTitle1 { get { return Sipping.sessions.GetTitle("1"); } }
        public string SetionTitle2 { get { return Sipping.sessions.GetTitle("2"); } }
        public string SetionTitle3 { get { return Sipping.sessions.GetTitle("3"); } }
        public string SetionTitle4 { get { return Sipping.sessions.GetTitle("4"); } }
        public string SetionTitle5 { get { return Sipping.sessions.GetTitle("5"); } }
        public string SetionTitle6 { get { return Sipping.sessions.GetTitle("6"); } }
        public string SetionTitle7 { get { return Sipping.sessions.GetTitle("7"); } }
        public string SetionTitle8 { get { return Sipping.sessions.GetTitle("8"); } }
        public string SetionTitle9 { get { return Sipping.sessions.GetTitle("9"); } }
        public string SetionTitle0 { get { return Sipping.sessions.GetTitle("0"); } }
        #endregion
        #region Sipping IsEditing property
        public sipping Sipping
        {
            get { return sipping; }
            set
            {
                sipping = value;
                // The selected slot moves to its session in the new object, so edits are not made
                // to the old one.
                if (ActiveSetion != null)
                    ActiveSetion = sipping.sessions.GetSession(ActiveSetion.key);
                // Re-reads every slot's availability and title from the newly assigned object.
                UpdateView();
            }
        }
        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                isEditing = value;
                NotifyPropertyChanged("IsEditing");
                // Edit mode runs with no input bindings at all, and leaving it restores the
                // snapshot taken in the constructor. Clearing first keeps repeated switches from
                // piling up duplicate bindings.
                InputBindings.Clear();
                if (!isEditing)
                {
                    InputBindings.AddRange(runInputBindingCollection);
                }
                NotifyPropertyChanged("EditingVisibility");
                // The refresh enables or disables the text boxes and re-evaluates slot
                // availability for the new mode.
                UpdateView();
            }
        }
        /// <summary>
        /// The control starts in run mode, with the input bindings from construction still in
        /// place.
        /// </summary>
        bool isEditing = false;
        #endregion
    }
}
