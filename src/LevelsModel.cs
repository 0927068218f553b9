/*
 * Backs the lightbox window by holding the current colour and brightness. It saves settings as
 * JSON in a Documents folder and maps either named presets or ASCOM filter wheel slots to stored
 * colour/level strings. Settings come in two parts: the application-wide Settings object holds the
 * profile list and current profile, and a per-profile Profile object has a file name that follows
 * the current profile. Init loads both files, hooks the ColourAndLevel change handler and copies
 * stored values into the bound properties; after that, each colour change is written back and
 * saved. In ASCOM mode a 250 ms timer polls the wheel on the UI dispatcher, and a position change
 * loads the calibration stored for the new slot.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using ExtendedControls;
using Lightbox.Properties;
using Newtonsoft.Json;
using ASCOM.DriverAccess;
using ASCOM.Utilities;
using Newtonsoft.Json.Linq;

namespace Lightbox
{
    /// <summary>
    /// ColourAndLevel stays null until Init runs, so Init must be called before anything that reads
    /// the colour, brush or presets.
    /// </summary>
    public class LevelsModel : INotifyPropertyChanged
    {
        public LevelsModel()
        {
            profileSettings = new Properties.Profile();
            // SettingsKey keeps each profile's values apart inside the settings store, keyed by
            // the profile name recorded as current.
            profileSettings.SettingsKey = nonProfileSettings.CurrentProfile;
        }

        /// <summary>
        /// Re-running Init reloads both files, replaces ColourAndLevel with a fresh object and
        /// refreshes every bound property.
        /// </summary>
        internal void ResetValues()
        {
            Init();
        }

        internal void CreateProfile(string profileName, bool useCurrent)
        {
            // If useCurrent is true, the current settings are kept and stored under the new key,
            // so the new profile starts as a copy. CurrentProfile names the new profile before the
            // save, since profileFilename follows it.
            nonProfileSettings.Profiles.Add(profileName);
            if (!useCurrent)
            {
                profileSettings = new Properties.Profile();
            }
            profileSettings.SettingsKey = profileName;
            nonProfileSettings.CurrentProfile = profileName;
            // With no argument, saveConfigFile writes both the profile file and Settings.json, so
            // the new profile's JSON file exists as soon as it is created.
            saveConfigFile();
        }

        /// <summary>
        /// Unknown names are ignored. Settings.json is saved first so it records the new current
        /// profile, then only the profile file named after it is read, then refreshData pushes the
        /// loaded values into the bound properties.
        /// </summary>
        internal void LoadProfile(string profileName)
        {
            if (nonProfileSettings.Profiles.Contains(profileName))
            {
                nonProfileSettings.CurrentProfile = profileName;
                saveConfigFile(true);
                loadConfigFile(true);
                refreshData();
            }
        }

        /// <summary>
        /// The list entry is removed using the model's _currentProfile, while the file path comes
        /// from nonProfileSettings.CurrentProfile, which is read before either name is changed.
        /// </summary>
        internal void DeleteProfile()
        {
            nonProfileSettings.Profiles.Remove(CurrentProfile);
            if (File.Exists(profileFilename))
            {
                File.Delete(profileFilename);
            }
            // Assigning the property rather than the field runs the setter, which loads the
            // Default profile and saves Settings.json.
            CurrentProfile = "Default";
            NotifyPropertyChanged("Profiles");
            NotifyPropertyChanged("ProfilesPlusNew");
        }

        /// <summary>
        /// profileSettings holds per-profile values such as colour, presets, filter calibrations,
        /// display, mode and wheel name; nonProfileSettings is the shared Settings.Default instance
        /// holding the profile list and current profile name.
        /// </summary>
        private Properties.Profile profileSettings = new Properties.Profile();
        private Settings nonProfileSettings = Settings.Default;

        /// <summary>
        /// Fixed tooltip texts, exposed through ToolTips so the views can bind to them by property
        /// name.
        /// </summary>
        public class ToolTipsCls
        {
            public string Description => "SM Lightbox is a utility to help astrophotographers in the aquisition of flat frames. " +
                              "It is especially useful for users of mono cameras with electronic filter wheels.\n\n\n\n" +
                              "Tutorials and more info are available on the website: <Hyperlink NavigateUri=\"flats-helper.example\" RequestNavigate-\"Hyperlink_RequestNavigate\">flats-helper." +
                              "example</Hyperlink>";

            public string SwitchModes => "Use calibration mode to calibrate DM Lightbox.\n\n" +
                                         "Calibration means setting the brightness level and hue for each filter.\n\n" +
                                         "You can either create presets for each filter (which you can initiate from a vbs script); " +
                                         "or, you can use ASCOM to bind a level/hue combination to a position of the filter wheel.\n\n" +
                                         "In run mode, if you're using ASCOM, the set level and hue will be loaded automaticaly to match the filter wheel position.";
            public string Level => "Set the brightness level";
            public string Hue => "Set the hue using the RGB sliders";
            public string Display => "Pick which monitor to use as a lightbox";


            public string Mode => "Select which mode to use.\n\n" +
                                  "You can either create presets for each filter (which you can initiate from a vbs script); " +
                                  "or, you can use ASCOM to bind a level/hue combination to a position of the filter wheel.\n\n" +
                                  "In run mode, if you're using ASCOM, the set level and hue will be loaded automaticaly to match the filter wheel position.";
            public string Load => "Pick a preset to set the brightness level and hue to match the filter in use.";
            public string Save => "Create a preset for the current brightness level and hue. This can then be reloaded when you want to create flats for the current filter/camera combination.\n\n" +
                                  "A vbs script will be created (in the Documents\\Lightbox folder) which can be used to load this preset from your sequencing software.";
            public string Remove => "Delete the current preset.  The corresponding vbs script will also be deleted.";


            public string Filter => "Use the select button (in calibration mode) to choose an ASCOM filter wheel";
            public string Set => "When you have selected the correct brightness level and hue for getting good flats for the current filter, click Set";
            public string Position => "This is the current filter wheel position.  Use your sequencing software to set the filter you want to calibrate and monitor the mean brightness level in test exposures until you've reached the best level";

            public string Profile => "Use profiles to create different settings for different equipment (e.g. for two different scopes)";
            public string DeleteProfile => "Delete the current profile";
        }

        private ToolTipsCls _tt = new ToolTipsCls();
        public ToolTipsCls ToolTips => _tt;


        private string _currentProfile = "Default";
        /// <summary>
        /// creatingProfile is true only while the NewProfile dialog is open, so a second
        /// "&lt;New&gt;" arriving during it takes the else branch, where LoadProfile ignores it
        /// unless a profile has that name.
        /// </summary>
        private bool creatingProfile = false;
        
        /// <summary>
        /// "&lt;New&gt;" is the sentinel item added by ProfilesPlusNew; choosing it opens the
        /// creation dialog instead of loading a profile.
        /// </summary>
        public string CurrentProfile
        {
            get => _currentProfile;
            set
            {
                if (value == "<New>" && !creatingProfile)
                {
                    creatingProfile = true;
                    var newProfileWindow = new NewProfile(this);
                    // Only a confirmed dialog with a non-blank name changes _currentProfile; on
                    // cancel it keeps its old value, and the notification at the end makes the
                    // bound selector read that value back instead of showing "<New>".
                    if (newProfileWindow.ShowDialog().Value && !String.IsNullOrWhiteSpace(newProfileWindow.ProfileName))
                    {
                        NotifyPropertyChanged("Profiles");
                        NotifyPropertyChanged("ProfilesPlusNew");
                        if (!newProfileWindow.UseCurrent)
                        {
                            // Init rebuilds ColourAndLevel from whatever profileSettings now
                            // holds, so ColourAndLevel is announced to let bindings pick up the
                            // new object.
                            Init();
                            NotifyPropertyChanged("ColourAndLevel");
                        }
                        _currentProfile = newProfileWindow.ProfileName;
                    }
                    creatingProfile = false;
                }
                else
                {
                    // LoadProfile skips names not in the list, but _currentProfile is set to the
                    // value either way.
                    LoadProfile(value);
                    _currentProfile = value;
                    // Passing true writes only Settings.json, leaving the profile file untouched.
                    saveConfigFile(true);
                }
                NotifyPropertyChanged("CurrentProfile");
            }
        }

        public List<string> Profiles
        {
            get
            {
                // Blank entries in the stored collection are skipped.
                return nonProfileSettings.Profiles.Cast<string>().Where(r => !String.IsNullOrWhiteSpace(r)).ToList();
            }
        }

        public List<string> ProfilesPlusNew
        {
            get
            {
                // Same list as Profiles with the "<New>" sentinel appended last, the item the
                // CurrentProfile setter treats as a request to create a profile.
                return nonProfileSettings.Profiles.Cast<string>().Where(r => !String.IsNullOrWhiteSpace(r))
                        .Concat(new List<string>() { "<New>" }).ToList();
            }

        }

        /// <summary>
        /// Config is loaded before ColourAndLevel is created, and the change handler is attached
        /// before SetFrom, so changes raised during SetFrom already flow back into profileSettings.
        /// </summary>
        public void Init()
        {
            loadConfigFile();
            ColourAndLevel = new ColourAndLevel();
            ColourAndLevel.PropertyChanged += ColourAndLevel_PropertyChanged;
            // The stored level is set aside because the handler copies
            // ColourAndLevel.AdjustmentLevel into profileSettings on any change raised during
            // SetFrom; restoring and reassigning it keeps the saved level rather than the new
            // object's.
            var level = profileSettings.AdjustmentLevel;
            ColourAndLevel.SetFrom(Lightbox.ColourAndLevel.FromString(profileSettings.ColourAndLevel, profileSettings.AdjustmentLevel));
            profileSettings.AdjustmentLevel = level;
            ColourAndLevel.AdjustmentLevel = profileSettings.AdjustmentLevel;
            // Assigning CurrentProfile runs its setter, which calls LoadProfile (save, reload and
            // refreshData) before refreshData runs again below.
            CurrentProfile = nonProfileSettings.CurrentProfile;
            refreshData();
        }

        private void refreshData()
        {
            
            // Cleared first because the property setters below may load stored values, and those
            // count as saved state.
            IsDirty = false;
            TargetDisplay = profileSettings.TargetDisplay;
            // Any Mode other than "Presets", including null, selects ASCOM mode.
            PresetsMode = profileSettings.Mode == "Presets";
            ASCOMMode = !PresetsMode;
            setPresetsFromConfig();
            // The FilterWheelName setter connects to the wheel only when the name actually
            // changes.
            FilterWheelName = profileSettings.FilterWheel;
            // -2 differs from the -1 the poller reports for a moving or disconnected wheel and
            // from every slot index ASCOM reports, so the next poll sees a change and runs
            // FilterMoved.
            FilterPosition = -2;

            // A first argument after the executable is taken as a preset name; this is the
            // argument getCommandLine adds for the generated .vbs scripts.
            var args = Environment.GetCommandLineArgs();
            if (args.Count() > 1)
            {
                if (PresetExists(args[1]))
                {
                    CurrentPresetName = args[1];
                }
            }
            setCurrentPreset();
        }

        /// <summary>
        /// Each colour or level change redraws the fill brush, stores the values, saves both files
        /// and reselects any matching preset. IsDirty is set last so nothing inside preset matching
        /// clears it.
        /// </summary>
        private void ColourAndLevel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FillBrush = new SolidColorBrush(BGColour);
            profileSettings.ColourAndLevel = ColourAndLevel.ToString();
            profileSettings.AdjustmentLevel = ColourAndLevel.AdjustmentLevel;
            saveConfigFile();
            setCurrentPreset();
            NotifyPropertyChanged("ColourAndLevel");
            IsDirty = true;
        }

        public IEnumerable<string> Screens => WindowExt.ScreenList;

        internal void CopyCommandline()
        {
            // CommandLineToReRun is the string built by setCurrentPreset for the preset matched at
            // that time.
            Clipboard.SetText(CommandLineToReRun);
        }

        /// <summary>
        /// A blank name does nothing. Otherwise the preset is added or overwritten, the stored
        /// collection is rebuilt from the whole dictionary, and a launcher script is written.
        /// </summary>
        internal void SavePreset()
        {
            if (String.IsNullOrWhiteSpace(CurrentPresetName)) return;

            if (PresetExists(CurrentPresetName))
            {
                PresetValues[CurrentPresetName] = ColourAndLevel.ToString();
            }
            else
            {
                PresetValues.Add(CurrentPresetName, ColourAndLevel.ToString());
            }
            // Editing the dictionary in place does not run the PresetValues setter, so the Presets
            // list has to be announced here.
            NotifyPropertyChanged("Presets");
            // Presets are stored as "name=value" strings. The value holds no '=', so
            // setPresetsFromConfig splits at the last one and names may contain '='.
            profileSettings.Presets = 
                PresetValues.Where(r => !String.IsNullOrWhiteSpace(r.Key) && r.Value != null).Aggregate(new StringCollection(), 
                    (a, r) =>
                    {
                        a.Add(r.Key + "=" + r.Value.ToString());
                        return a;
                     });
            saveConfigFile();
            // Writes or overwrites Presets\<name>.vbs under the app folder in Documents.
            createVBSforPreset(CurrentPresetName);
            setCurrentPreset();
            // The Remove button is enabled now that the preset exists.
            SetRemoveButton();
            IsDirty = false;
        }

        /// <summary>
        /// The default of -1 means the current wheel position. If that is also negative (moving,
        /// disconnected or the initial -2), nothing is stored.
        /// </summary>
        internal void SetFilterLevel(short filterPosition = -1)
        {
            if (filterPosition < 0)
            {
                filterPosition = FilterPosition;
            }
            if (filterPosition < 0)
            {
                return;
            }

            if (filterValues.ContainsKey(filterPosition))
            {
                filterValues[filterPosition] = ColourAndLevel.ToString();
            }
            else
            {
                filterValues.Add(filterPosition, ColourAndLevel.ToString());
            }
            // Each entry becomes "slot=value" with the zero-based slot, e.g. slot 2 gives
            // "2=value". setPresetsFromConfig splits these back on '='.
            profileSettings.FilterSettings = filterValues.Where(r => r.Value != null).Aggregate(new StringCollection(),
                (a, r) =>
                {
                    a.Add(r.Key.ToString() + "=" + r.Value.ToString());
                    return a;
                });
            saveConfigFile();
            IsDirty = false;
        }

        private bool _calibrationMode { get; set; }

        /// <summary>
        /// Calibration mode gates the save prompt in FilterMoved and stops setCurrentPreset from
        /// matching presets.
        /// </summary>
        public bool CalibrationMode
        {
            get => _calibrationMode;
            set
            {
                _calibrationMode = value;
                NotifyPropertyChanged("CalibrationMode");
            }
        }

        private bool _presetsMode = true;
        /// <summary>
        /// Starts in presets mode. The setter saves only on a real change, storing "Presets" or
        /// "ASCOM", which refreshData reads back; ASCOMMode is derived, so both names are
        /// announced.
        /// </summary>
        public bool PresetsMode
        {
            get => _presetsMode;
            set
            {
                if (PresetsMode != value)
                {
                    _presetsMode = value;
                    profileSettings.Mode = _presetsMode ? "Presets" : "ASCOM";
                    saveConfigFile();
                    NotifyPropertyChanged("PresetsMode");
                    NotifyPropertyChanged("ASCOMMode");
                }
            }
        }

        /// <summary>
        /// Maps a zero-based wheel slot to the stored colour/level string loaded when the wheel
        /// reaches that slot.
        /// </summary>
        private Dictionary<short, string> filterValues = new Dictionary<short, string>();

        public bool ASCOMMode
        {
            get => !PresetsMode;
            set => PresetsMode = !value;
        }

        private string _filterWheelName;
        /// <summary>
        /// A new name is stored, connected to and then passed to FilterMoved with -1 as the
        /// previous position, which skips the unsaved-changes prompt and loads the calibration for
        /// the current slot.
        /// </summary>
        public string FilterWheelName
        {
            get => _filterWheelName;
            set
            {
                if (_filterWheelName != value)
                {
                    _filterWheelName = value;
                    profileSettings.FilterWheel = _filterWheelName;
                    ConnectToFilterWheel();
                    FilterMoved(-1);
                    NotifyPropertyChanged("FilterWheelName");
                }
            }
        }

        private short _filterPosition;
        public short FilterPosition
        {
            get => _filterPosition;
            set
            {
                if (_filterPosition != value)
                {
                    // The old position is kept so FilterMoved can offer to save unsaved
                    // calibration against the slot the wheel just left.
                    var originalPosition = _filterPosition;
                    _filterPosition = value;
                    FilterMoved(originalPosition);
                    NotifyPropertyChanged("FilterPosition");
                }
            }
        }

        /// <summary>
        /// Does nothing in presets mode. In calibration mode with unsaved changes it asks before
        /// loading the new slot's values.
        /// </summary>
        private void FilterMoved(short previousPosition)
        {
            if (PresetsMode)
            {
                return;
            }
            if (CalibrationMode && IsDirty && previousPosition != -1)
            {
                // The message box pumps messages, so queued poll callbacks can run while it is
                // open; pausing makes them skip, so FilterPosition does not change again and
                // FilterMoved is not re-entered mid-question.
                PauseFilterMonitoring = true;
                if (MessageBox.Show(
                        "The filter is moving and you have unsaved changes for the last filter position.  Do you want to save these settings against the previous position?",
                        "Filter moved",
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    SetFilterLevel(previousPosition);
                }

                PauseFilterMonitoring = false;
            }
            // Values are loaded only if the slot has an entry that differs from the current one; a
            // slot with no entry keeps the current colour. IsDirty is cleared afterwards because
            // SetFrom's change events pass through the handler, which marks it dirty.
            if (filterValues.ContainsKey(FilterPosition) && ColourAndLevel.ToString() != filterValues[FilterPosition])
            {
                ColourAndLevel.SetFrom(Lightbox.ColourAndLevel.FromString(filterValues[FilterPosition],
                    profileSettings.AdjustmentLevel));
                IsDirty = false;
            }
        }

        private bool _filterReady;
        /// <summary>
        /// True while the poller sees a settled slot. EnabledSetButton depends on it, so both are
        /// announced.
        /// </summary>
        public bool FilterReady
        {
            get => _filterReady;
            set
            {
                if (_filterReady != value)
                {
                    _filterReady = value;
                    NotifyPropertyChanged("FilterReady");
                    NotifyPropertyChanged("EnabledSetButton");
                }
            }
        }

        /// <summary>
        /// Set is enabled only when the wheel has settled and there are unsaved changes.
        /// </summary>
        public bool EnabledSetButton => FilterReady && IsDirty;

        private string _filterStatus;
        public string FilterStatus
        {
            get => _filterStatus;
            set
            {
                if (_filterStatus != value)
                {
                    _filterStatus = value;
                    NotifyPropertyChanged("FilterStatus");
                }
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why PollFilterWheel
        /// marshals onto the UI dispatcher.
        /// </summary>
        private Timer filterWheelPoller { get; set; }

        /// <summary>
        /// A blank name does nothing. The field and poller are replaced only after the new wheel
        /// connects; if that fails after the old wheel was disconnected, the old poller keeps
        /// running and reports "Not connected".
        /// </summary>
        private void ConnectToFilterWheel()
        {
            if (String.IsNullOrWhiteSpace(FilterWheelName))
            {
                return;
            }
            try
            {
                // The previous wheel is released first, so connections don't pile up.
                if (filterWheel != null) filterWheel.Connected = false;
                var newFilterWheel = new FilterWheel(FilterWheelName);
                newFilterWheel.Connected = true;
                filterWheel = newFilterWheel;
            }
            catch
            {
                MessageBox.Show("Can't connect to the filter wheel.  Please check the connections and then restart the lightbox.");
                return;
            }
            // Starts polling only after a successful connection; a failed connect returns before
            // this, so no timer runs for it. The previous wheel's timer is disposed first.
            filterWheelPoller?.Dispose();
            // 250 ms gives four polls a second.
            filterWheelPoller = new Timer(250);
            filterWheelPoller.Elapsed += PollFilterWheel;
            filterWheelPoller.Start();
        }

        /// <summary>
        /// The work runs through Dispatcher.Invoke because it sets bound properties and may show a
        /// message box. TaskCanceledException, raised when the queued call is aborted (for example
        /// as the dispatcher shuts down), is swallowed.
        /// </summary>
        private void PollFilterWheel(object sender, ElapsedEventArgs e)
        {
            try
            {
                MainWindow.Current.Dispatcher.Invoke(() =>
                {
                    if (!PauseFilterMonitoring)
                    {
                        short newPos;
                        if (filterWheel != null && filterWheel.Connected)
                        {
                            newPos = filterWheel.Position;
                            // ASCOM reports Position -1 while the wheel is moving.
                            if (filterWheel.Position == -1)
                            {
                                FilterStatus = "Filter moving";
                            }
                            else
                            {
                                // Adds one to show a one-based slot: Position 0 is shown as
                                // "Current filter position: 1".
                                FilterStatus = $"Current filter position: {filterWheel.Position + 1}";
                            }
                        }
                        else
                        {
                            newPos = -1;
                            FilterStatus = "Not connected";
                        }

                        // Assigning FilterPosition only on a change avoids repeat FilterMoved
                        // calls; FilterReady turns false for -1, whether moving or disconnected.
                        if (newPos != FilterPosition)
                        {
                            FilterPosition = newPos;
                            FilterReady = FilterPosition != -1;
                        }
                    }
                });
            }
            catch (TaskCanceledException)
            {

            }


        }

        private FilterWheel filterWheel { get; set; }


        /// <summary>
        /// Opens the ASCOM chooser with the current wheel preselected. A blank result (cancel)
        /// leaves the selection unchanged; otherwise the setter connects to the new wheel.
        /// </summary>
        internal void SelectAscomDevice()
        {
            Chooser chooser = new Chooser();
            chooser.DeviceType = "FilterWheel";
            var result = chooser.Choose(FilterWheelName);
            if (!String.IsNullOrWhiteSpace(result))
            {
                FilterWheelName = result;
            }
        }

        /// <summary>
        /// The script launches this executable with the preset name as its argument, which
        /// refreshData picks up at startup.
        /// </summary>
        private void createVBSforPreset(string newPreset)
        {
            var dir = getAppDir("Presets");
            var cmdLine = getCommandLine(newPreset);

            TextWriter tw = new StreamWriter(dir + "\\" + newPreset + ".vbs");
            tw.WriteLine("Dim objShell");
            tw.WriteLine("Set objShell = WScript.CreateObject(\"WScript.Shell\")");
            // Quotes are doubled to fit inside a VBScript string literal, e.g. "app.exe" "Ha"
            // becomes ""app.exe"" ""Ha"".
            tw.WriteLine("objShell.Run(\"" + cmdLine.Replace("\"", "\"\"") + "\")");
            // Keeps the script alive for three seconds after starting the app.
            tw.WriteLine("WScript.Sleep 3000");
            tw.WriteLine("Set objShell = Nothing");
            tw.Flush();
            tw.Close();
        }

        /// <summary>
        /// Builds the SM Lightbox folder under Documents, plus an optional subfolder, creating
        /// either on demand, so every path built from it has an existing directory.
        /// </summary>
        private string getAppDir(string subDir = null)
        {
            var myDocs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var dir = myDocs + "\\SM Lightbox";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            if (subDir != null)
            {
                dir += "\\" + subDir;
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            return dir;
        }

        /// <summary>
        /// profileOnly skips Settings.json. Each file is read only if present, and its settings
        /// object is reset first, so keys absent from the file fall back to defaults.
        /// </summary>
        private void loadConfigFile(bool profileOnly = false)
        {
            if (!profileOnly && File.Exists(settingsFilename))
            {
                nonProfileSettings.Reset();

                var stream = new StreamReader(settingsFilename);
                // The file is a JSON array of Key/Value objects, matching what saveConfigFile
                // writes.
                var theList = JsonConvert.DeserializeObject<List<KeyValuePair<string, object>>>(stream.ReadToEnd());
                foreach (var setting in theList)
                {
                    setConfig(nonProfileSettings, setting);
                }
                stream.Close();
            }

            if (File.Exists(profileFilename))
            {
                profileSettings.Reset();
                // Reset clears the key, so it is reapplied from the current profile name before
                // values are assigned.
                profileSettings.SettingsKey = nonProfileSettings.CurrentProfile;
                var stream = new StreamReader(profileFilename);
                var theList = JsonConvert.DeserializeObject<List<KeyValuePair<string, object>>>(stream.ReadToEnd());
                foreach (var setting in theList)
                {
                    setConfig(profileSettings, setting);
                }
                stream.Close();
            }
        }

        /// <summary>
        /// Assigns one loaded value to the setting with the same name, converting the types that do
        /// not survive the JSON round trip.
        /// </summary>
        private static void setConfig(ApplicationSettingsBase settings, KeyValuePair<string, object> kvp)
        {
            // StringCollections get serialised as JArrays by Newtonsoft, so have to turn it back into a StringCollection
            if (kvp.Value is JArray jarray && settings.Properties[kvp.Key].PropertyType == typeof(StringCollection))
            {
                var sc = new StringCollection();
                foreach (var value in jarray)
                {
                    sc.Add((string) value);
                }
                settings[kvp.Key] = sc;
            }
            //when we write out the values as strings, int32s get read back as int64s.  
            // So we'll detect this here and convert them back to int32s
            else if (kvp.Value is Int64 && settings.Properties[kvp.Key].PropertyType == typeof(Int32))
            {
                settings[kvp.Key] = (int)(Int64)kvp.Value;
            }
                
            else
            {
                settings[kvp.Key] = kvp.Value;
            }
        }


        /// <summary>
        /// Follows nonProfileSettings.CurrentProfile at each call: profile "Scope2" maps to
        /// Config\Profile_Scope2.json, so the name must be set before saving or loading.
        /// </summary>
        private string profileFilename => getAppDir("Config") + "\\Profile_" + nonProfileSettings.CurrentProfile + ".json";
        private string settingsFilename => getAppDir("Config") + "\\Settings.json";

        /// <summary>
        /// Passing true writes only Settings.json. Each part is saved through the settings provider
        /// and also dumped as Key/Value pairs, which Newtonsoft writes as {"Key":..,"Value":..}
        /// objects that loadConfigFile reads back.
        /// </summary>
        private void saveConfigFile(bool nonProfileOnly = false)
        {
            if (!nonProfileOnly)
            {
                profileSettings.Save();

                TextWriter profileWriter = new StreamWriter(profileFilename);
                profileWriter.WriteLine(JsonConvert
                    .SerializeObject(profileSettings.PropertyValues.Cast<SettingsPropertyValue>()
                        .Select(r => new KeyValuePair<string, object>(r.Name, r.PropertyValue))));
                profileWriter.Close();
            }

            nonProfileSettings.Save();

            TextWriter settingsWriter = new StreamWriter(settingsFilename);
            settingsWriter.WriteLine(JsonConvert.SerializeObject(nonProfileSettings.PropertyValues.Cast<SettingsPropertyValue>()
                .Select(r => new KeyValuePair<string, object>(r.Name, r.PropertyValue))));
            settingsWriter.Close();

        }

        /// <summary>
        /// A blank name does nothing. The name is copied first because setCurrentPreset can change
        /// CurrentPresetName before the script is deleted.
        /// </summary>
        internal void RemovePreset()
        {
            if (String.IsNullOrWhiteSpace(CurrentPresetName)) return;
            var removedPreset = CurrentPresetName;
            if (PresetExists(CurrentPresetName))
            {
                // A new dictionary instance is built, dropping the removed name and any blank
                // keys, so the PresetValues setter announces the list.
                PresetValues = PresetValues.Where(r => r.Key != CurrentPresetName && !String.IsNullOrWhiteSpace(r.Key)).ToDictionary(k => k.Key, v => v.Value);
                profileSettings.Presets = PresetValues.Aggregate(new StringCollection()
                                         , (a, r) =>
                                         {
                                             a.Add(r.Key + "=" + r.Value.ToString());
                                             return a;
                                         });
                NotifyPropertyChanged("Presets");
                saveConfigFile();
            }
            // After removal the current values match no preset, unless another holds the same
            // string, so the name usually becomes empty.
            setCurrentPreset();
            // File.Delete does not throw when the file is absent, and getAppDir has ensured the
            // folder exists.
            File.Delete(getAppDir("Presets") + "\\" + removedPreset + ".vbs");
        }

        private string _targetDisplay;

        /// <summary>
        /// On a change, the main window is moved to the chosen screen if it already exists, focus
        /// goes back to the control window, and the choice is saved.
        /// </summary>
        public string TargetDisplay
        {
            get => _targetDisplay;
            set
            {
                if (_targetDisplay != value)
                {
                    _targetDisplay = value;
                    if (MainWindow.Current != null)
                    {
                        MainWindow.Current.MaximizeToSecondaryMonitor(_targetDisplay);
                        MainWindow.Current.App.TheControlWindow.Focus();
                    }
                    profileSettings.TargetDisplay = _targetDisplay;
                    saveConfigFile();
                    NotifyPropertyChanged("TargetDisplay");
                }
            }
        }

        public void ResetToGrey()
        {
            // Equal channels give white: BGColour scales 50/50 to 255 for each.
            ColourAndLevel.RedLevel = ColourAndLevel.GreenLevel = ColourAndLevel.BlueLevel = 50;
        }

        public void ResetTo(int r, int g, int b)
        {
            ColourAndLevel.RedLevel = r;
            ColourAndLevel.GreenLevel = g;
            ColourAndLevel.BlueLevel = b;
        }

        /// <summary>
        /// Skipped in calibration mode. The first preset whose stored string equals the current
        /// values becomes the current preset and window title; with no match the title shows the
        /// brightness, e.g. "40%".
        /// </summary>
        private void setCurrentPreset()
        {
            if (CalibrationMode) return;
            var found = "";
            if (PresetValues != null)
            {
                if (PresetValues.Any(r => r.Value.Equals(ColourAndLevel.ToString())))
                {
                    found = PresetValues.Where(r => r.Value.Equals(ColourAndLevel.ToString())).First().Key;
                    MainWindow.Current.Title = found;
                }
                else
                {
                    found = "";
                }

            }
            else
            {
                found = "";
            }
            
            if (found != CurrentPresetName)
            {
                // LoadCurrentPreset, run by this setter, changes nothing here because the values
                // already match.
                CurrentPresetName = found;
            }

            if (CurrentPresetName == "")
            {
                MainWindow.Current.Dispatcher.Invoke(() =>
                {
                    MainWindow.Current.Title = $"{ColourAndLevel.BrightnessLevel }%";
                });
            }
            // Rebuilt for every match so the copied command line always names the matched preset,
            // or none.
            CommandLineToReRun = getCommandLine(CurrentPresetName);
        }

        /// <summary>
        /// Quotes the executable path and, if a preset is given, appends its quoted name: preset Ha
        /// gives "&lt;exe path&gt;" "Ha".
        /// </summary>
        private string getCommandLine(string currentPreset)
        {
            var path = "\"" + Environment.GetCommandLineArgs()[0] + "\"";
            if (!String.IsNullOrWhiteSpace(currentPreset))
            {
                path += " \"" + currentPreset + "\"";
            }

            return path;
        }

        private Brush _fillBrush;

        public Brush FillBrush
        {
            get => _fillBrush;
            set
            {
                if (_fillBrush != value)
                {
                    _fillBrush = value;
                    NotifyPropertyChanged("FillBrush");
                }
            }
        }

        /// <summary>
        /// Channels are scaled so the highest slider gives 255, and alpha carries brightness. R
        /// 100, G 50, B 25 gives 255, 127, 63, and brightness 50 gives alpha 127.
        /// </summary>
        public Color BGColour
        {
            get
            {

                var high = Math.Max(ColourAndLevel.RedLevel, Math.Max(ColourAndLevel.GreenLevel, ColourAndLevel.BlueLevel));
                return new Color
                {
                    R = sliderToCol(ColourAndLevel.RedLevel, high),
                    G = sliderToCol(ColourAndLevel.GreenLevel, high),
                    B = sliderToCol(ColourAndLevel.BlueLevel, high),
                    A = (byte)(255 * ColourAndLevel.AdjustedBrightnessLevel / 100)
                };
            }
        }

        private byte sliderToCol(int sliderLevel, int high)
        {
            // The result is truncated when cast to byte: 50/100*255 = 127.5 becomes 127.
            return (byte)((double)sliderLevel / high * 255);
        }

        /// <summary>
        /// Presets are split at the last '=' so names may contain '='. Filter entries are split on
        /// '=', and the part before it is parsed as a short slot number.
        /// </summary>
        private void setPresetsFromConfig()
        {
            PresetValues = profileSettings.Presets == null ? new Dictionary<string, string>() :
                   profileSettings.Presets.Cast<string>().Where(r => !String.IsNullOrWhiteSpace(r))
                                                         .ToDictionary(k => k.Substring(0, k.LastIndexOf('='))
                                                                     , v => v.Substring(v.LastIndexOf('=') + 1));

            // set the filterValues dictionary - these are the saved calibration settings that are loaded when the user changes filter wheel position
            filterValues = profileSettings.FilterSettings == null ? new Dictionary<short, string>() :
                profileSettings.FilterSettings.Cast<string>().Where(r => !String.IsNullOrWhiteSpace(r))
                    .ToDictionary(k => short.Parse(k.Split("=".ToCharArray())[0])
                              , v => v.Split("=".ToCharArray())[1]);


        }

        /// <summary>
        /// Maps preset name to colour/level string. The setter announces Presets only when a new
        /// instance is assigned; in-place edits need their own notification.
        /// </summary>
        private Dictionary<string, string> _presetValues = new Dictionary<string, string>();
        public Dictionary<string, string> PresetValues
        {
            get => _presetValues;
            set
            {
                if (_presetValues != value)
                {
                    _presetValues = value;
                    NotifyPropertyChanged("Presets");
                }
            }
        }


        public List<string> Presets
        {
            get { return PresetValues.Keys.Where(r => !String.IsNullOrWhiteSpace(r)).ToList(); }
        }

        private string _currentPresetName;
        /// <summary>
        /// A new name loads that preset's values, if it exists, and records it in profileSettings.
        /// </summary>
        public string CurrentPresetName
        {
            get => _currentPresetName;
            set
            {
                if (_currentPresetName != value)
                {
                    _currentPresetName = value;
                    LoadCurrentPreset();
                    profileSettings.CurrentPreset = _currentPresetName;
                    NotifyPropertyChanged("CurrentPresetName");
                }
            }
        }

        /// <summary>
        /// Set only by setCurrentPreset and raises no change notification.
        /// </summary>
        public string CommandLineToReRun { get; set; }

        public ColourAndLevel ColourAndLevel { get; set; }

        /// <summary>
        /// Loads only if the preset exists and differs from the current values, then clears IsDirty
        /// because the loaded state matches what is stored.
        /// </summary>
        private void LoadCurrentPreset()
        {
            if (PresetExists(CurrentPresetName))
            {
                if (ColourAndLevel.ToString() != PresetValues[CurrentPresetName])
                {
                    ColourAndLevel.SetFrom(Lightbox.ColourAndLevel.FromString(PresetValues[CurrentPresetName], profileSettings.AdjustmentLevel));
                    IsDirty = false;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Names are plain strings and must match property names exactly for bindings to update.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        private bool _isDirty;

        /// <summary>
        /// Every assignment notifies, even with the same value, and also refreshes
        /// EnabledSetButton.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                _isDirty = value;
                NotifyPropertyChanged("IsDirty");
                NotifyPropertyChanged("EnabledSetButton");
            }
        }

        /// <summary>
        /// Set only by FilterMoved around its message box; while true, polls skip their work.
        /// </summary>
        public bool PauseFilterMonitoring { get; private set; }

        /// <summary>
        /// Finds the open window tagged "ControlCalib" and enables its Remove button only when the
        /// current preset exists; with no such window it does nothing.
        /// </summary>
        public void SetRemoveButton()
        {
            if (Application.Current.Windows.Cast<Window>().Any(w => (string)w.Tag == "ControlCalib"))
            {
                var win = (ControlCalibration)Application.Current.Windows.Cast<Window>().Where(w => (string)w.Tag == "ControlCalib").First();
                win.RemoveButton.IsEnabled = PresetExists(CurrentPresetName);
            }
        }

        /// <summary>
        /// The name must not be null: Dictionary.ContainsKey throws ArgumentNullException for a
        /// null key.
        /// </summary>
        private bool PresetExists(string preset)
        {
            return PresetValues.ContainsKey(preset);
        }
    }
}
