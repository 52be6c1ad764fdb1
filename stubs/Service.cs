// Stand-in for the Synapse 3 service: its contract types and the clients the host hands its modules.
using System;
using System.Collections.Generic;
using Contract.Common;
using Contract.MappingsLib;
using Ixtelin.Synapse3.Common.Interfaces;

namespace Contract.Common
{
    public class Device
    {
        public int Layout { get; set; }
        public uint Product_ID { get; set; }
        public long Handle { get; set; }
    }

    public class Profile
    {
        public Guid ProfileId { get; set; }
        public string Name { get; set; }
    }
}

namespace Contract.MappingsLib
{
    public class Mappings { }
}

namespace Ixtelin.Synapse3.Model
{
    public class DeviceEventsClient
    {
        private static readonly DeviceEventsClient instance = new DeviceEventsClient();

        public event Action<Device, Guid> OnProfileChanged;
        public event Action<Device, bool> OnEventResetOnboardMemChanged;
        public event Action<Mappings> OnMappingsChanged;

        public static DeviceEventsClient getInstance() => instance;
    }

    public class AccountsClient
    {
        private static readonly AccountsClient instance = new AccountsClient();

        public static AccountsClient Instance() => instance;
    }

    public class ProfileControllerClient : IProfileControllerClient
    {
        private static readonly Dictionary<long, Profile> activeProfiles = new Dictionary<long, Profile>();

        public Profile GetActiveProfileByDeviceHandle(long handle)
        {
            if (!activeProfiles.TryGetValue(handle, out Profile profile))
                activeProfiles[handle] = profile = new Profile { ProfileId = Guid.NewGuid(), Name = "Default" };
            return profile;
        }
    }

    public class GamingModeControllerClient : IDisposable
    {
        public void Dispose() { }
    }

    public class MacroClient : IMacroClient { }
    public class MappingClient : IMappingClient { }
    public class DefaultMappingClient : IDefaultMappingClient { }
    public class KeyboardKeysClient : IKeyboardKeysClient { }
    public class LightingEffectsClient : ILightingEffectsClient { }
    public class DPIStagesControllerClient : IDPIStagesControllerClient { }
    public class DPILimitsControllerClient : IDPILimitsControllerClient { }
    public class PowerManagementClient : IPowerManagementClient { }
    public class LedBrightnessClient { }
    public class LedPowerSettingsClient { }
    public class OnBoardMemClient { }
    public class FunctionSwitchClient { }
    public class SystemVgaClient { }
    public class SystemLedPowerSettingsClient { }
}
