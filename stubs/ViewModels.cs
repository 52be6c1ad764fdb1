// Stand-in for the Synapse 3 host: the shared control view models and models that it hands its modules.
using System;
using System.Collections.Generic;
using System.Linq;
using Contract.Common;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.Common.Interfaces;
using Ixtelin.Synapse3.CommonVMs.Common;
using Ixtelin.Synapse3.CustomizeModel;
using Ixtelin.Synapse3.Model;
using Ixtelin.Synapse3.NewProfileModel;

namespace Ixtelin.Synapse3.NewProfileModel
{
    public class NewDeviceProfile
    {
        public Profile DeviceProfile { get; set; }
    }
}

namespace Ixtelin.Synapse3.ProfileVM
{
    public class ProfileViewModel
    {
        private readonly ProfileControllerClient profileController;
        private readonly List<int> productIds;
        private NewDeviceProfile selectedProfile;

        public ProfileViewModel(ProfileControllerClient profileController, AccountsClient accountsClient, Utility utility, List<int> productIds, bool isMacro)
        {
            this.profileController = profileController;
            this.productIds = productIds;
            ReloadProfiles();
        }

        public event Action<NewDeviceProfile, bool> SelectedProfileChangedEvent;
        public event Action<NewDeviceProfile, bool> SelectedProfileResetEvent;

        public List<NewDeviceProfile> ProfileList { get; private set; }

        public NewDeviceProfile SelectedProfile
        {
            get => selectedProfile;
            set
            {
                selectedProfile = value;
                SelectedProfileChangedEvent?.Invoke(value, false);
            }
        }

        public void ReloadProfiles()
        {
            ProfileList = ApplicationSetting.GetApplicationSettingInstance().PlugedDevices
                .Select(UtilityFunctions.ConvertToDeviceInfo)
                .Where(device => productIds.Contains((int)device.Product_ID))
                .Select(device => new NewDeviceProfile { DeviceProfile = profileController.GetActiveProfileByDeviceHandle(device.Handle) })
                .ToList();
        }
    }
}

namespace Ixtelin.Synapse3.CustomizeModel
{
    public class ButtonModel
    {
        public string HID { get; set; }
        public string DefaultValue { get; set; }
        public string AssignmentKey { get; set; }
        public string AssignmentValue { get; set; }
        public bool IsHidden { get; set; }
    }

    public class GroupModel
    {
        public List<ButtonModel> ButtonList { get; set; }
    }
}

namespace Ixtelin.Synapse3.CustomizeControlsVM
{
    public static class TopViewLoader
    {
        // A device layout with no button assignment list of its own is shown as US.
        public static int GetCommonLayout(int deviceLayout) => Enum.IsDefined(typeof(LayoutEnum), deviceLayout) ? deviceLayout : (int)LayoutEnum.US;
    }

    public class TopViewModel
    {
        public TopViewModel(IUtility utility, int layout) { }

        public IEnumerable<GroupModel> Groups { get; private set; }

        public void AssignButtons(IEnumerable<GroupModel> groups) => Groups = groups;
    }

    public abstract class CustomizeControlViewModel
    {
        private readonly TopViewModel topViewModel;

        protected CustomizeControlViewModel(IEnumerable<GroupModel> groupList, TopViewModel topViewModel)
        {
            this.topViewModel = topViewModel;
            UpdateGroupList(groupList);
        }

        public event Action<object> HideHyperShiftFirstLoadEvent;

        public IEnumerable<GroupModel> GroupList { get; private set; }
        public bool IsGamingMode { get; set; }
        public bool IsHyperShift { get; private set; }

        public void UpdateGroupList(IEnumerable<GroupModel> groupList)
        {
            GroupList = groupList;
            topViewModel.AssignButtons(groupList);
        }

        public void OnLoad(bool isHyperShift, bool reloadMapping = false) => IsHyperShift = isHyperShift;

        public void UpdateAssignments(bool isHyperShift) => IsHyperShift = isHyperShift;

        public void UpdateInterdeviceAssignment() { }

        // No assignment edit waits to be saved: the stand-in makes none.
        public bool CheckForAssignmentChanges(bool discardChanges, bool showDialog = true) => true;

        public void Unload() { }
    }

    public class KeyboardCustomizeControlViewModel : CustomizeControlViewModel
    {
        public KeyboardCustomizeControlViewModel(IEnumerable<GroupModel> groupList, TopViewModel topViewModel, IUtility utility, IDefaultMappingClient defaultMappingClient, IMappingClient mappingClient, IKeyboardKeysClient keyboardKeysClient, IMacroClient macroClient, ILightingEffectsClient lightingEffectsClient, IProfileControllerClient profileControllerClient, IDPIStagesControllerClient dpiStagesClient, IDPILimitsControllerClient dpiLimitsClient, IDeviceHelper deviceHelper, IProductNameHelper productNameHelper, IKeyAssignmentHelper keyAssignmentHelper, OnBoardMemClient onBoardMemClient, bool isMacro, FunctionSwitchClient functionSwitchClient)
            : base(groupList, topViewModel) { }
    }
}

namespace Ixtelin.Synapse3.CustomizeControlsVM.GameMode
{
    public class GameModeAssembler
    {
        public GameModeAssembler(GamingModeControllerClient client, Device deviceInfo, DeviceEventsClient deviceEvents, object activeProfile) { }
    }

    public class GameModeVm
    {
        public GameModeVm(GameModeAssembler gameModeAssembler) { }

        public event Action<int, bool, bool, bool, bool, bool> UpdateDisableKeys;

        public bool AppsKeyVisibility { get; set; }

        public void OnLoad() { }

        public void Unload() { }
    }
}

namespace Ixtelin.Synapse3.CommonVMs.Common
{
    public class ProcessProxy { }
}

namespace Ixtelin.Synapse3.CommonVMs
{
    public class KeyboardPropertiesVM
    {
        public KeyboardPropertiesVM(ProcessProxy processProxy)
        {
            ProcessProxy = processProxy;
        }

        public ProcessProxy ProcessProxy { get; }
    }
}

namespace Ixtelin.Synapse3.CommonVMs.Brightness
{
    public class BrightnessHelper
    {
        public BrightnessHelper(LedBrightnessClient client)
        {
            Client = client;
        }

        public LedBrightnessClient Client { get; }
    }

    public class BrightnessVM
    {
        public BrightnessVM(BrightnessHelper helper)
        {
            Helper = helper;
        }

        public BrightnessHelper Helper { get; }

        public void OnLoad() { }

        public void Unload() { }
    }
}

namespace Ixtelin.Synapse3.CommonVMs.SwitchOffLighting
{
    public class SwitchOffLightingHelper
    {
        public SwitchOffLightingHelper(LedPowerSettingsClient client)
        {
            Client = client;
        }

        public LedPowerSettingsClient Client { get; }
    }

    public class SwitchOffLightingVM
    {
        public SwitchOffLightingVM(SwitchOffLightingHelper helper)
        {
            Helper = helper;
        }

        public SwitchOffLightingHelper Helper { get; }

        public void OnLoad() { }
    }
}

namespace Ixtelin.Synapse3.LightingControlsVM
{
    public class LightingModel { }
    public class BasicLightingEffectsVM { }
}

namespace Ixtelin.Synapse3.NewCombinedLightingEffectsViewModel
{
    public class NewCombinedLightingEffectsVM
    {
        public void OnLoad() { }

        public void OnUnload() { }
    }
}

namespace Ixtelin.Synapse3.DimLightingViewModel
{
    public class DimLightingVM
    {
        public void OnLoad() { }

        public void Unload() { }
    }
}

namespace Ixtelin.Synapse3.PowerVM
{
    public class PowerSavingControlVM
    {
        public PowerSavingControlVM(IPowerManagementClient client, IUtility utility)
        {
            Client = client;
            Utility = utility;
        }

        public IPowerManagementClient Client { get; private set; }
        public IUtility Utility { get; }

        public void OnLoad(IPowerManagementClient client) => Client = client;

        public void Unload() { }
    }
}

namespace Ixtelin.Synapse3.KeyswitchOptimizationViewModel
{
    public class KeyswitchOptimizationVM
    {
        public void OnLoad() { }
    }
}

namespace Ixtelin.Synapse3.BatteryIndicatorViewModel
{
    public class NewBatteryIndicatorViewModel { }
}
