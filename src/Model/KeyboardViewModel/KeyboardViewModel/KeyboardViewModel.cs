/*
 * Builds and owns the child view models behind a keyboard device's customize, lighting, power,
 * profile and game-mode panels, and keeps them in step with device and profile events. The full
 * constructor reads the device layout, wires commands and subscriptions, creates the profile view
 * model, and then loads the customize, lighting and power panels with a fresh button mapping. The
 * macro constructor loads only the profile and customize parts. Later reloads reuse the child view
 * models already created and call their OnLoad instead of rebuilding them. The isLoading flag
 * stays set from construction until the first real tab selection, and it holds back first-load
 * dismissal and change checks. Unloaded reverses the subscriptions made in InitializeCommands and
 * LoadProfileControls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Documents;
using Newtonsoft.Json;
using Ixtelin.Synapse3.BatteryIndicatorViewModel;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.Common.Helper;
using Ixtelin.Synapse3.Common.Interfaces;
using Ixtelin.Synapse3.Common.Mouse;
using Ixtelin.Synapse3.CommonVMs;
using Ixtelin.Synapse3.CommonVMs.Brightness;
using Ixtelin.Synapse3.CommonVMs.Common;
using Ixtelin.Synapse3.CommonVMs.SwitchOffLighting;
using Ixtelin.Synapse3.CustomizeControlsVM;
using Ixtelin.Synapse3.CustomizeControlsVM.GameMode;
using Ixtelin.Synapse3.CustomizeModel;
using Ixtelin.Synapse3.DimLightingViewModel;
using Ixtelin.Synapse3.KeyswitchOptimizationViewModel;
using Ixtelin.Synapse3.LightingControlsVM;
using Ixtelin.Synapse3.Model;
using Ixtelin.Synapse3.NewCombinedLightingEffectsViewModel;
using Ixtelin.Synapse3.NewProfileModel;
using Ixtelin.Synapse3.PowerVM;
using Ixtelin.Synapse3.ProfileVM;
using Ixtelin.Synapse3.ViewModelCommon;
using Unity;
using static Ixtelin.Synapse3.Common.ApplicationSetting;

namespace Ixtelin.Synapse3.KeyboardViewModel
{
    public class KeyboardViewModel : ObservableObjectModel
    {
        /// <summary>
        /// -1 means no tab is selected yet, and TabSelectionChanged ignores that value.
        /// </summary>
        private int selectedTabIndex = -1;
        /// <summary>
        /// Set by both constructors and cleared only in TabSelectionChanged. While it is true,
        /// HideHypershiftFirstLoadCommandExecute and CheckForCustomizeChanged do nothing, and
        /// SetProfileOnResetOrDelete skips its assignment check.
        /// </summary>
        private bool isLoading;
        private LightingModel lightingDataContext;
        private CustomizeControlViewModel customizeControlDataContext;
        private TopViewModel topViewModelDataContext;
        private ProfileViewModel profileVM;
        private NewBatteryIndicatorViewModel batteryIndicatorViewModel;
        private DimLightingVM dimLightingVM;
        private PowerSavingControlVM powerSavingControlVM;
        public bool ShowLoadingAnimation { get => showLoadingAnimation; set { showLoadingAnimation = value; OnPropertyChanged("ShowLoadingAnimation"); } }
        public CommonVMs.KeyboardPropertiesVM KeyboardProperties { get => keyboardProperties; set { keyboardProperties = value; OnPropertyChanged("KeyboardProperties"); } }
        public LightingModel LightingModel { get => lightingModel; set { lightingModel = value; OnPropertyChanged<LightingModel>("LightingModel"); } }

        public ProfileViewModel ProfileVM
        {
            get => profileVM;
            set
            {
                profileVM = value;
                OnPropertyChanged("profileVM");
            }
        }

        public NewBatteryIndicatorViewModel BatteryIndicatorViewModel
        {
            get => batteryIndicatorViewModel;
            set
            {
                batteryIndicatorViewModel = value;
                OnPropertyChanged("BatteryIndicatorViewModel");
            }
        }

        public DimLightingVM DimLightingVM
        {
            get => dimLightingVM;
            set
            {
                dimLightingVM = value;
                OnPropertyChanged("DimLightingVM");
            }
        }

        public PowerSavingControlVM PowerSavingControlVM
        {
            get => powerSavingControlVM;
            set
            {
                powerSavingControlVM = value;
                OnPropertyChanged("PowerSavingControlVM");
            }
        }

        /// <summary>
        /// Assigning the current value again does nothing. A new value raises the notification
        /// first and then runs TabSelectionChanged.
        /// </summary>
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                if (selectedTabIndex != value)
                {
                    selectedTabIndex = value;
                    OnPropertyChanged("SelectedTabIndex");
                    TabSelectionChanged();
                }
            }
        }

        /// <summary>
        /// Created lazily, so reading this property never returns null even before anything has
        /// been assigned.
        /// </summary>
        public LightingModel LightingDataContext
        {
            get
            {
                if (lightingDataContext == null)
                {
                    lightingDataContext = new LightingModel();
                }
                return lightingDataContext;
            }
            set
            {
                lightingDataContext = value;
                OnPropertyChanged("LightingDataContext");
            }
        }
        public CustomizeControlViewModel CustomizeControlDataContext
        {
            get => customizeControlDataContext;
            set
            {
                customizeControlDataContext = value;
                OnPropertyChanged("CustomizeControlDataContext");
            }
        }

        public TopViewModel TopViewModelDataContext
        {
            get => topViewModelDataContext;
            set
            {
                topViewModelDataContext = value;
                OnPropertyChanged("TopViewModelDataContext");
            }
        }

        /// <summary>
        /// LoadButtonGroupList and UpdateHiddenButtons replace this collection rather than changing
        /// its contents. For that reason UpdateCustomizeForHyperShift passes the new instance to
        /// the customize view model.
        /// </summary>
        private ObservableCollection<GroupModel> groupList = new ObservableCollection<GroupModel>();
        public ObservableCollection<GroupModel> GroupList
        {
            get => groupList;
            set
            {
                groupList = value;
                OnPropertyChanged("GroupList");
            }
        }

        public bool IsHyperShift
        {
            get => isHyperShift;
            set
            {
                isHyperShift = value;
                OnPropertyChanged("IsHyperShift");
            }
        }

        public NewCombinedLightingEffectsVM NewCombinedLightingEffectsVM
        {
            get => newCombinedLightingEffectsVM;
            set
            {
                newCombinedLightingEffectsVM = value;
                OnPropertyChanged(nameof(NewCombinedLightingEffectsVM));
            }
        }

        public BasicLightingEffectsVM BasicLightingEffectsVM
        {
            get => basicLightingEffectsVM;
            set
            {
                basicLightingEffectsVM = value;
                OnPropertyChanged(nameof(BasicLightingEffectsVM));
            }
        }

        public BrightnessVM BrightnessVM
        {
            get
            {
                return brightnessVM;
            }
            set
            {
                brightnessVM = value;
                OnPropertyChanged(nameof(BrightnessVM));
            }
        }

        public SwitchOffLightingVM SwitchOffLightingVM
        {
            get { return switchOffLightingVM; }
            set
            {
                switchOffLightingVM = value;
                OnPropertyChanged(nameof(SwitchOffLightingVM));
            }
        }

        public bool IsMacro
        {
            get => isMacro;
            set
            {
                isMacro = value;
                OnPropertyChanged("IsMacro");
            }
        }
        /// <summary>
        /// Looked up in the application resources when the object is built. The as-cast leaves it
        /// null if the resource is missing or is not a Brush.
        /// </summary>
        private Brush memoryIconPath = Application.Current.TryFindResource("solidBatteryFill") as Brush;
        public Brush MemoryIconPath
        {
            get => memoryIconPath;
            set
            {
                memoryIconPath = value;
                OnPropertyChanged("MemoryIconPath");
            }
        }

        /// <summary>
        /// Mirrors the application setting of the same name, read in CheckHyperShiftFirstLoad. It
        /// is cleared once, and then persisted, by HideHypershiftFirstLoadCommandExecute.
        /// </summary>
        public bool IsHypershiftFirstLoad
        {
            get => isHyperShiftFirstLoad;
            set
            {
                isHyperShiftFirstLoad = value;
                OnPropertyChanged("IsHypershiftFirstLoad");
            }
        }

        public GameModeVm GameModeVm
        {
            get => gameModeVm;
            set
            {
                gameModeVm = value;
                OnPropertyChanged("GameModeVm");
            }
        }

        public KeyswitchOptimizationVM KeyswitchOptimizationDataContext
        {
            get => keyswitchOptimizationDataContext;
            set
            {
                keyswitchOptimizationDataContext = value;
                OnPropertyChanged<KeyswitchOptimizationVM>("KeyswitchOptimizationDataContext");
            }
        }

        public SensitivityPollingRateModel SensitivityPollingRate
        {
            get => sensitivityPollingRateModel;
            set
            {
                sensitivityPollingRateModel = value;
                OnPropertyChanged<SensitivityPollingRateModel>("SensitivityPollingRate");
            }
        }

        #region Command
        public ICommand UnLoadedCommand { get; set; }
        public ICommand HyperShiftCheckedCommand { get; set; }
        public ICommand ConfigureMacrosCommand { get; set; }
        public ICommand ConfigureLightpacsCommand { get; set; }
        public ICommand HideHypershiftFirstLoadCommand { get; set; }

        #endregion
        #region Event
        /// <summary>
        /// Raised by the matching commands. With no subscriber, the null-conditional invoke makes
        /// the command a no-op.
        /// </summary>
        public event Action ConfigureMacrosAction;
        public event Action ConfigureLightpacsAction;

        /// <summary>
        /// Passed to ProfileViewModel, and also used to ignore onboard-memory reset events from
        /// devices whose Product_ID is not in the list.
        /// </summary>
        private List<int> productIds = new List<int>() { 660 };
        /// <summary>
        /// Stays -1 until Initialize sets it. LoadButtonGroupList casts it to LayoutEnum to build
        /// the file name, and TopViewModel receives it when first created.
        /// </summary>
        private int layout = -1;
        private bool isHyperShift;
        private bool showLoadingAnimation;
        private DeviceEventsClient deviceEventsClient;
        private GamingModeControllerClient gamingModeControllerClient;
        private bool isMacro = false;
        private System.Windows.Controls.Grid obmGrid;
        private bool obmPanelVisible;

        private NewCombinedLightingEffectsVM newCombinedLightingEffectsVM;
        private BasicLightingEffectsVM basicLightingEffectsVM;
        private BrightnessVM brightnessVM;
        private SwitchOffLightingVM switchOffLightingVM;
        private BrightnessHelper brightnessHelper;
        private LedBrightnessClient ledBrightnessClient;
        private LedPowerSettingsClient ledPowerSettingsClient;
        private SwitchOffLightingHelper switchOffLightingHelper;
        private IUnityContainer container;
        private SynchronizationContext synchronizationContext;
        private IUtility systemUtility;
        private CommonVMs.KeyboardPropertiesVM keyboardProperties;
        #endregion
        private bool isHyperShiftFirstLoad;
        private GameModeVm gameModeVm;
        private KeyswitchOptimizationVM keyswitchOptimizationDataContext;
        private SensitivityPollingRateModel sensitivityPollingRateModel;
        private LightingModel lightingModel;

        /// <summary>
        /// The order of steps matters. Initialize must set deviceEventsClient and layout before
        /// InitializeCommands subscribes to events and before LoadCustomizeControl reads the layout
        /// file. Profile controls come before the panels so that ProfileVM exists for later event
        /// handlers. systemVgaClient and systemLedPowerSettingsClient are accepted here but are not
        /// stored.
        /// </summary>
        public KeyboardViewModel(IUnityContainer container, SynchronizationContext synchronizationContext, SystemVgaClient systemVgaClient, SystemLedPowerSettingsClient systemLedPowerSettingsClient, IUtility utility)
        {
            this.container = container;
            this.synchronizationContext = synchronizationContext;
            this.systemUtility = utility;
            this.isLoading = true;
            Initialize();
            InitializeCommands();
            CheckFirstLoads();
            LoadProfileControls();
            LoadControlsForSelectedTab(reloadMapping: true);
        }

        /// <summary>
        /// Macro mode skips CheckFirstLoads, the lighting panel and the power panel. It loads the
        /// profiles with isMacro set and the customize panel with a fresh mapping, then announces
        /// that the macro data is loaded.
        /// </summary>
        public KeyboardViewModel(bool forMacro)
        {
            this.IsMacro = forMacro;
            this.isLoading = true;
            Initialize();
            InitializeCommands();
            LoadProfileControls(true);
            LoadCustomizeControl(true);
            UtilityFunctions.RaiseMacroDataLoadedEvent();
        }

        /// <summary>
        /// Casts the current device to Contract.Common.Device to read its layout, which is then
        /// mapped to the shared layout value.
        /// </summary>
        private void Initialize()
        {
            deviceEventsClient = DeviceEventsClient.getInstance();
            layout = TopViewLoader.GetCommonLayout(((Contract.Common.Device)GetApplicationSettingInstance().CurrentDevice).Layout);
        }

        /// <summary>
        /// The restore callback registered here lets the shell ask, through
        /// CheckForCustomizeChanged, whether unsaved customize edits should hold up a switch. The
        /// game mode view model is created here if it is missing, so the UpdateDisableKeys
        /// subscription below has an instance to attach to.
        /// </summary>
        private void InitializeCommands()
        {
            UnLoadedCommand = new RelayCommand(Unloaded);
            HyperShiftCheckedCommand = new RelayCommand(HyperShiftModified);
            ConfigureMacrosCommand = new RelayCommand(ConfigureMacrosCommandExecute);
            ConfigureLightpacsCommand = new RelayCommand(ConfigureLightpacsCommandExecute);
            HideHypershiftFirstLoadCommand = new RelayCommand(HideHypershiftFirstLoadCommandExecute);
            UtilityFunctions.LanguageChange += LanguageChanged;
            deviceEventsClient.OnProfileChanged += DeviceEventsClient_OnProfileChanged;
            deviceEventsClient.OnEventResetOnboardMemChanged += DeviceEventsClient_OnEventResetOnboardMemChanged;
            deviceEventsClient.OnMappingsChanged += DeviceEventsClient_OnMappingsChanged;
            GetApplicationSettingInstance().PlugedDevices.CollectionChanged += PlugedDevices_CollectionChanged;
            UtilityFunctions.SetCurrentPluginCallBack(CallBackType.RestoreControlChangesBeforeSwitching, func: x => { return CheckForCustomizeChanged(); });
            if (this.GameModeVm == null)
                LoadGameMode();

            GameModeVm.UpdateDisableKeys += GameModeVm_UpdateDisableKeys;
        }

        /// <summary>
        /// Only state is read. The customize panel goes into gaming mode exactly when state equals
        /// GameModeState.Enable, and every other state turns it off.
        /// </summary>
        private void GameModeVm_UpdateDisableKeys(int state, bool windowsKey, bool appsKey, bool isAltTabKey, bool isAltF4Key, bool isGameRunning)
        {
            if (state == (int)GameModeState.Enable)
                CustomizeControlDataContext.IsGamingMode = true;
            else CustomizeControlDataContext.IsGamingMode = false;
        }

        /// <summary>
        /// Refreshes the panels after a language change without forcing a new button mapping.
        /// reloadMapping is false, so the group list is reread only if it is still empty.
        /// </summary>
        public void LanguageChanged()
        {
            if (this.IsMacro)
            {
                LoadCustomizeControl(false);
            }
            else
            {
                LoadControlsForSelectedTab(reloadMapping: false);
            }
        }

        /// <summary>
        /// The first selection other than -1 ends the loading phase. Leaving the Customize tab
        /// unloads the customize panel, and changing tabs also dismisses the HyperShift first-load
        /// hint once loading has finished.
        /// </summary>
        private void TabSelectionChanged()
        {
            if (SelectedTabIndex == -1)
                return;
            HideHypershiftFirstLoadCommandExecute(null);

            if (SelectedTabIndex != (int)ModuleShell.LeftMainTab.Customize)
                CustomizeControlDataContext.Unload();

            isLoading = false;
        }

        /// <summary>
        /// The game mode view model and its controller client are created only once. OnLoad runs on
        /// every call, so this method also acts as a refresh.
        /// </summary>
        private void LoadGameMode()
        {
            if (this.GameModeVm == null)
            {
                deviceEventsClient = DeviceEventsClient.getInstance();
                gamingModeControllerClient = new GamingModeControllerClient();
                GameModeAssembler gameModeAssembler = new GameModeAssembler(gamingModeControllerClient, UtilityFunctions.ConvertToDeviceInfo(GetApplicationSettingInstance().CurrentDevice), deviceEventsClient, GetApplicationSettingInstance().ActiveProfile);
                GameModeVm = new GameModeVm(gameModeAssembler);
                GameModeVm.AppsKeyVisibility = true;
                GameModeVm.UpdateDisableKeys += GameModeVm_UpdateDisableKeys;
            }
            GameModeVm.OnLoad();
        }

        /// <summary>
        /// The first call only constructs the view model. Every later call reloads the existing one
        /// instead.
        /// </summary>
        private void LoadKeyswitchOptimization()
        {
            if (KeyswitchOptimizationDataContext == null)
            {
                KeyswitchOptimizationDataContext = new KeyswitchOptimizationVM();
            }

            else
            {
                KeyswitchOptimizationDataContext.OnLoad();
            }
        }

        /// <summary>
        /// The list is cleared before it is filled, so repeated calls do not add duplicate polling
        /// rates.
        /// </summary>
        private void LoadPollingRate()
        {
            if (SensitivityPollingRate == null)
                SensitivityPollingRate = new SensitivityPollingRateModel();

            SensitivityPollingRate.DummyList.Clear();
            DeviceHelper.GetDeviceInstance(GetApplicationSettingInstance().CurrentDevice).PollingRateList
                .ForEach(x => SensitivityPollingRate.DummyList.Add(x));
        }

        /// <summary>
        /// Loads the customize, lighting and power panels whatever SelectedTabIndex is.
        /// reloadMapping is passed only to the customize step.
        /// </summary>
        private void LoadControlsForSelectedTab(bool reloadMapping = false)
        {
            LoadCustomizeControl(reloadMapping);
            LoadLightingControls();
            LoadPowerControls();
        }
        private void ConfigureMacrosCommandExecute(object obj) => ConfigureMacrosAction?.Invoke();

        private void ConfigureLightpacsCommandExecute(object obj) => ConfigureLightpacsAction?.Invoke();

        /// <summary>
        /// Resets HyperShift and unloads every child view model that exists. It disposes the gaming
        /// mode client and clears it, then detaches the handlers attached in InitializeCommands and
        /// LoadProfileControls.
        /// </summary>
        private void Unloaded(object obj)
        {
            IsHyperShift = false;
            HideHypershiftFirstLoadCommandExecute(null);
            CustomizeControlDataContext?.Unload();
            NewCombinedLightingEffectsVM?.OnUnload();
            BrightnessVM?.Unload();
            PowerSavingControlVM?.Unload();
            DimLightingVM?.Unload();
            GameModeVm?.Unload();
            gamingModeControllerClient?.Dispose();
            gamingModeControllerClient = null;
            UtilityFunctions.LanguageChange -= LanguageChanged;
            deviceEventsClient.OnProfileChanged -= DeviceEventsClient_OnProfileChanged;
            deviceEventsClient.OnEventResetOnboardMemChanged -= DeviceEventsClient_OnEventResetOnboardMemChanged;
            deviceEventsClient.OnMappingsChanged -= DeviceEventsClient_OnMappingsChanged;
            ProfileVM.SelectedProfileChangedEvent -= ProfileVM_SelectedProfileChangedEvent;
            ProfileVM.SelectedProfileResetEvent -= ProfileVM_SelectedProfileResetEvent;
            GetApplicationSettingInstance().PlugedDevices.CollectionChanged -= PlugedDevices_CollectionChanged;
            GameModeVm.UpdateDisableKeys -= GameModeVm_UpdateDisableKeys;
        }

        private void CheckFirstLoads()
        {
            CheckHyperShiftFirstLoad();
        }

        private void CheckHyperShiftFirstLoad()
        {
            IsHypershiftFirstLoad = GetApplicationSettingInstance().IsHypershiftFirstLoad;
        }

        /// <summary>
        /// Has no effect while loading or once the hint has been hidden. Otherwise it clears the
        /// flag both here and in the application settings, and then saves the settings.
        /// </summary>
        private void HideHypershiftFirstLoadCommandExecute(object obj)
        {
            if (!IsHypershiftFirstLoad || isLoading)
                return;

            IsHypershiftFirstLoad = false;
            GetApplicationSettingInstance().IsHypershiftFirstLoad = false;
            UtilityFunctions.UpdateSetting();
        }
        /// <summary>
        /// The client and helper instances created at the top are used only when the customize view
        /// model is first built. The button groups are reread from disk when none are loaded yet or
        /// when reloadMapping is true. Later calls pass IsHyperShift and reloadMapping to the
        /// existing view model's OnLoad.
        /// </summary>
        private void LoadCustomizeControl(bool reloadMapping = false)
        {
            IUtility utility = new Utility();
            IMacroClient macroClient = new MacroClient();
            IMappingClient mappingClient = new MappingClient();
            IDefaultMappingClient defaultMappingClient = new DefaultMappingClient();
            IKeyboardKeysClient keyboardKeysClient = new KeyboardKeysClient();
            ILightingEffectsClient lightingEffectClient = new LightingEffectsClient();
            IProfileControllerClient profileControllerClient = new ProfileControllerClient();
            IDPIStagesControllerClient dpiStageClient = new DPIStagesControllerClient();
            IDPILimitsControllerClient dpiLimitClient = new DPILimitsControllerClient();
            IDeviceHelper deviceInstanceHelper = new DeviceInstanceHelper();
            IProductNameHelper productNameHelper = new ProductNameHelperInstance();
            IKeyAssignmentHelper keyAssignmentHelper = new KeyAssignmentHelper();

            if (groupList.Count == 0 || reloadMapping)
            {
                LoadButtonGroupList();
            }

            if (TopViewModelDataContext == null)
            {
                TopViewModelDataContext = new TopViewModel(utility, layout);
            }

            if (CustomizeControlDataContext == null)
            {
                CustomizeControlDataContext = new KeyboardCustomizeControlViewModel(groupList, TopViewModelDataContext, utility, defaultMappingClient, mappingClient, keyboardKeysClient, macroClient, lightingEffectClient, profileControllerClient, dpiStageClient, dpiLimitClient, deviceInstanceHelper, productNameHelper, keyAssignmentHelper, null, IsMacro, null);
            }
            else
                CustomizeControlDataContext.OnLoad(IsHyperShift, reloadMapping);

            CustomizeControlDataContext.HideHyperShiftFirstLoadEvent += HideHypershiftFirstLoadCommandExecute;

            if (KeyboardProperties == null)
            {
                KeyboardProperties = new CommonVMs.KeyboardPropertiesVM(new ProcessProxy());
            }
            LoadGameMode();
        }

        /// <summary>
        /// obj is the requested toggle state as a boxed bool. The toggle is applied only when
        /// CheckForAssignmentChanges(false) returns true. Otherwise IsHyperShift is set to the
        /// opposite value, which puts the control back. For example, turning it on (true) while the
        /// check returns false leaves IsHyperShift false.
        /// </summary>
        private void HyperShiftModified(object obj)
        {
            HideHypershiftFirstLoadCommandExecute(null);

            bool isHyperShiftModified = (bool)obj;
            if (CustomizeControlDataContext.CheckForAssignmentChanges(false))
            {
                IsHyperShift = isHyperShiftModified;
                IsHyperShiftChanged();
            }
            else
                IsHyperShift = !isHyperShiftModified;
        }

        /// <summary>
        /// Combining the assembly's file path with two parent steps gives the folder above the one
        /// holding the assembly. For example, C:\App\bin\X.dll resolves to C:\App. The JSON list is
        /// then read from ButtonAssignmentList_&lt;layout name&gt;.txt there. If the file is
        /// absent, StreamReader throws FileNotFoundException.
        /// </summary>
        private void LoadButtonGroupList()
        {
            LayoutEnum layoutValue = (LayoutEnum)layout;
            string fullPath = Path.Combine(Path.GetFullPath(Path.Combine(Assembly.GetExecutingAssembly().Location, @"..\..\")).TrimEnd('\\'), string.Format(@"ButtonAssignmentList_{0}.txt", layoutValue));
            using (StreamReader r = new StreamReader(fullPath))
            {
                string json = r.ReadToEnd();
                List<GroupModel> items = JsonConvert.DeserializeObject<List<GroupModel>>(json);
                GroupList = new ObservableCollection<GroupModel>(items);
            }

            UpdateHiddenButtons();
        }

        /// <summary>
        /// Rereads the groups so that UpdateHiddenButtons works out the hidden flags again for the
        /// new HyperShift state. The result is then pushed to the customize and top views.
        /// </summary>
        private void IsHyperShiftChanged()
        {
            LoadButtonGroupList();
            UpdateCustomizeForHyperShift();
        }

        /// <summary>
        /// Returns early when the customize view model has not been created, for example if
        /// HyperShift is toggled before the panel loads.
        /// </summary>
        private void UpdateCustomizeForHyperShift()
        {
            if (CustomizeControlDataContext == null)
                return;

            CustomizeControlDataContext.UpdateGroupList(GroupList);
            CustomizeControlDataContext.OnLoad(IsHyperShift);

            TopViewModelDataContext.AssignButtons(GroupList);
        }
        /// <summary>
        /// The list copy holds the same GroupModel objects, so the button changes made in the loop
        /// show up in the rebuilt collection.
        /// </summary>
        private void UpdateHiddenButtons()
        {
            var updatedGroupList = GroupList.ToList();
            foreach (var groupModel in GroupList)
            {
                // A button with an empty HID is always hidden. The FN button gets the HyperShift
                // assignment, and every other such button gets the localized keyboard assignment
                // type.
                var hidButton = groupModel.ButtonList.ToList().FindAll(t => string.IsNullOrEmpty(t.HID));
                hidButton.ForEach(t =>
                {
                    if (t.DefaultValue.Equals("FN", StringComparison.InvariantCultureIgnoreCase))
                    {
                        t.AssignmentKey = "IXTELIN HYPERSHIFT";
                        t.AssignmentValue = "IXTELIN HYPERSHIFT";
                    }
                    else
                    {
                        t.AssignmentKey = UtilityFunctions.GetLocalizedValue("assignmentTypeKeyboard");
                    }                        
                    t.IsHidden = true;
                });

                if (IsHyperShift)
                {
                    // In HyperShift mode, buttons whose HID parses to a value from 58 to 72
                    // inclusive are also hidden. Convert.ToInt32 throws FormatException for a
                    // non-numeric HID.
                    var disabledButton = groupModel.ButtonList.ToList().FindAll(t => !string.IsNullOrEmpty(t.HID) && Convert.ToInt32(t.HID) >= 58 && Convert.ToInt32(t.HID) <= 72);
                    disabledButton.ForEach(t =>
                    {
                        t.IsHidden = true;
                    });
                }
            }
            // Setting the property to null first makes the setter raise two notifications, so
            // bound views see the collection change.
            GroupList = null;
            GroupList = new ObservableCollection<GroupModel>(updatedGroupList);
        }

        /// <summary>
        /// Returns false while loading or before the customize panel exists. Otherwise it returns
        /// the inverse of CheckForAssignmentChanges(false).
        /// </summary>
        public bool CheckForCustomizeChanged()
        {
            if (isLoading || CustomizeControlDataContext == null)
                return false;

            return !CustomizeControlDataContext.CheckForAssignmentChanges(false);
        }

        /// <summary>
        /// Selects the local profile whose id matches the device's new profile. If none matches,
        /// the selection is left as it is.
        /// </summary>
        private void DeviceEventsClient_OnProfileChanged(Contract.Common.Device device, Guid guid)
        {
            if (ProfileVM.ProfileList.FirstOrDefault(t => t.DeviceProfile.ProfileId == guid) is NewDeviceProfile deviceProfile)
            {
                ProfileVM.SelectedProfile = deviceProfile;
            }
        }
        /// <summary>
        /// Invoke runs the reload on the application dispatcher and blocks the raising thread until
        /// it finishes. The customize panel is rebuilt with a fresh mapping, and then the
        /// selected-key refresh is raised.
        /// </summary>
        private void DeviceEventsClient_OnMappingsChanged(Contract.MappingsLib.Mappings mappings)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                LoadCustomizeControl(true);
                UtilityFunctions.RaiseUpdateSelectedKeyEvent(null);
            });
        }

        /// <summary>
        /// Events from products outside productIds are ignored. For others, the profile list is
        /// reloaded and then the device's active profile is selected, if it is in the list.
        /// </summary>
        private void DeviceEventsClient_OnEventResetOnboardMemChanged(Contract.Common.Device device, bool success)
        {
            if (!productIds.Contains((int)device.Product_ID))
            {
                return;
            }

            ProfileVM.ReloadProfiles();
            ProfileControllerClient profileControllerClient = new ProfileControllerClient();
            var activeProfile = profileControllerClient.GetActiveProfileByDeviceHandle(device.Handle);
            if (ProfileVM.ProfileList.FirstOrDefault(t => t.DeviceProfile.ProfileId == activeProfile.ProfileId) is NewDeviceProfile deviceProfile)
            {
                ProfileVM.SelectedProfile = deviceProfile;
            }
        }

        /// <summary>
        /// A device being plugged or unplugged changes which assignments are valid, so both the
        /// HyperShift-aware assignments and the inter-device assignments are refreshed.
        /// </summary>
        private void PlugedDevices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            CustomizeControlDataContext.UpdateAssignments(IsHyperShift);

            CustomizeControlDataContext.UpdateInterdeviceAssignment();
        }

        #region Lighting
        /// <summary>
        /// Each of the three lighting view models is created with its own client and helper on the
        /// first call. Later calls only reload the existing view models through OnLoad.
        /// </summary>
        private void LoadLightingControls()
        {
            if (BrightnessVM == null)
            {
                ledBrightnessClient = new LedBrightnessClient();
                brightnessHelper = new BrightnessHelper(ledBrightnessClient);
                BrightnessVM = new BrightnessVM(brightnessHelper);
            }
            else
            {
                BrightnessVM.OnLoad();
            }

            if (SwitchOffLightingVM == null)
            {
                ledPowerSettingsClient = new LedPowerSettingsClient();
                switchOffLightingHelper = new SwitchOffLightingHelper(ledPowerSettingsClient);
                SwitchOffLightingVM = new SwitchOffLightingVM(switchOffLightingHelper);
            }
            else
            {
                SwitchOffLightingVM.OnLoad();
            }

            if (NewCombinedLightingEffectsVM == null)
            {
                NewCombinedLightingEffectsVM = new NewCombinedLightingEffectsVM();
            }
            else
            {
                NewCombinedLightingEffectsVM.OnLoad();
            }
        }
        #endregion Lighting

        #region Power
        /// <summary>
        /// The dim lighting view model is created once and reloaded on later calls. A new power
        /// management client is made on every call and passed either to the power saving
        /// constructor or to its OnLoad.
        /// </summary>
        private void LoadPowerControls()
        {
            if (DimLightingVM == null)
            {
                DimLightingVM = new DimLightingVM();
            }
            else
            {
                DimLightingVM.OnLoad();
            }

            IPowerManagementClient powerMgmtClient = new PowerManagementClient();
            IUtility utilityHelper = new Utility();
            if (PowerSavingControlVM == null)
            {
                PowerSavingControlVM = new PowerSavingControlVM(powerMgmtClient, utilityHelper);
            }
            else
            {
                PowerSavingControlVM.OnLoad(powerMgmtClient);
            }
        }
        #endregion Power

        /// <summary>
        /// Both constructors build a new ProfileViewModel here. The two handlers attached to it are
        /// detached again in Unloaded.
        /// </summary>
        private void LoadProfileControls(bool isMacro = false)
        {
            var profileController = new ProfileControllerClient();
            var utility = new Utility();
            var accountsClient = AccountsClient.Instance();
            ProfileVM = new ProfileViewModel(profileController, accountsClient, utility, productIds, isMacro);
            ProfileVM.SelectedProfileChangedEvent += ProfileVM_SelectedProfileChangedEvent;
            ProfileVM.SelectedProfileResetEvent += ProfileVM_SelectedProfileResetEvent;
        }

        /// <summary>
        /// The reset event and the changed event both lead to SetProfileOnResetOrDelete. Each
        /// passes its own flag as isActionSuccess.
        /// </summary>
        private void ProfileVM_SelectedProfileResetEvent(NewDeviceProfile selectedProfile, bool isProfileReset)
        {
            SetProfileOnResetOrDelete(selectedProfile, isProfileReset);
        }

        private void ProfileVM_SelectedProfileChangedEvent(NewDeviceProfile selectedProfile, bool isProfileDeleted)
        {
            SetProfileOnResetOrDelete(selectedProfile, isProfileDeleted);
        }

        /// <summary>
        /// A null profile, or one whose device profile has an empty name, is ignored. On the
        /// Customize tab after loading, a false flag triggers CheckForAssignmentChanges(true,
        /// false) before the panels reload. Normal mode reloads all panels with a fresh mapping,
        /// while macro mode reloads only the customize panel, with a loading indicator shown. A new
        /// LightingModel is always assigned at the end.
        /// </summary>
        private void SetProfileOnResetOrDelete(NewDeviceProfile selectedProfile, bool isActionSuccess)
        {
            if (selectedProfile == null)
                return;

            if (selectedProfile.DeviceProfile != null)
            {
                if (string.IsNullOrEmpty(selectedProfile.DeviceProfile.Name))
                    return;
            }

            if (SelectedTabIndex == (int)ModuleShell.LeftMainTab.Customize && !isLoading)
            {
                if (!isActionSuccess)
                {
                    CustomizeControlDataContext.CheckForAssignmentChanges(true, false);
                }
            }

            if (IsMacro == false)
            {
                LoadControlsForSelectedTab(reloadMapping: true);
            }
            else
            {
                ShowHideLoadingAnimation(show: true);
                LoadCustomizeControl(true);
                UtilityFunctions.RaiseUpdateSelectedKeyEvent(null);
                ShowHideLoadingAnimation(show: false);
            }

            this.LightingModel = new LightingModel();
        }

        /// <summary>
        /// Showing takes effect at once. Hiding happens on a continuation 500 ms later, so the
        /// indicator stays visible for at least that long after a quick reload.
        /// </summary>
        private void ShowHideLoadingAnimation(bool show)
        {
            if (show)
            {
                ShowLoadingAnimation = true;
            }
            else
            {
                Task.Delay(500).ContinueWith(t => ShowLoadingAnimation = false);
            }
        }
    }
}
