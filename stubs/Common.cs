// Stand-in for the Synapse 3 host: its shared library (view model base, settings, utility functions, interfaces, helpers).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using Contract.Common;
using Ixtelin.Synapse3.Common.Interfaces;
using Newtonsoft.Json;

namespace Ixtelin.Synapse3.ViewModelCommon
{
    public abstract class ObservableObjectModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void OnPropertyChanged<T>(string propertyName) => OnPropertyChanged(propertyName);
    }

    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute(parameter);
    }
}

namespace Ixtelin.Synapse3.Common
{
    public enum CallBackType { RestoreControlChangesBeforeSwitching }

    public enum GameModeState { Disable, Enable }

    // The layouts whose button assignment list the keyboard module ships.
    public enum LayoutEnum { US }

    public static class ModuleShell
    {
        public enum LeftMainTab { Customize, Lighting, Power }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class ApplicationSetting
    {
        internal static readonly string SettingFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ApplicationSetting.json");
        private static ApplicationSetting instance;

        public object CurrentDevice { get; set; }
        public ObservableCollection<object> PlugedDevices { get; } = new ObservableCollection<object>();
        public object ActiveProfile { get; set; }
        [JsonProperty]
        public bool IsHypershiftFirstLoad { get; set; } = true;

        public static ApplicationSetting GetApplicationSettingInstance()
        {
            if (instance == null)
                instance = File.Exists(SettingFile) ? JsonConvert.DeserializeObject<ApplicationSetting>(File.ReadAllText(SettingFile)) : new ApplicationSetting();
            return instance;
        }
    }

    public static class UtilityFunctions
    {
        private static readonly Dictionary<CallBackType, Func<object, bool>> callBacks = new Dictionary<CallBackType, Func<object, bool>>();
        private static readonly Dictionary<string, string> texts = new Dictionary<string, string> { { "assignmentTypeKeyboard", "Keyboard Function" } };

        public static event Action LanguageChange;
        public static event Action MacroDataLoadedEvent;
        public static event Action<object> UpdateSelectedKeyEvent;

        public static void SetCurrentPluginCallBack(CallBackType callBackType, Func<object, bool> func) => callBacks[callBackType] = func;

        public static void RaiseMacroDataLoadedEvent() => MacroDataLoadedEvent?.Invoke();

        public static void RaiseUpdateSelectedKeyEvent(object selectedKey) => UpdateSelectedKeyEvent?.Invoke(selectedKey);

        public static void UpdateSetting() => File.WriteAllText(ApplicationSetting.SettingFile, JsonConvert.SerializeObject(ApplicationSetting.GetApplicationSettingInstance()));

        public static Device ConvertToDeviceInfo(object device) => (Device)device;

        public static string GetLocalizedValue(string key) => texts.TryGetValue(key, out string text) ? text : key;
    }

    public class Utility : IUtility { }
}

namespace Ixtelin.Synapse3.Common.Interfaces
{
    public interface IUtility { }
    public interface IMacroClient { }
    public interface IMappingClient { }
    public interface IDefaultMappingClient { }
    public interface IKeyboardKeysClient { }
    public interface ILightingEffectsClient { }
    public interface IProfileControllerClient { }
    public interface IDPIStagesControllerClient { }
    public interface IDPILimitsControllerClient { }
    public interface IDeviceHelper { }
    public interface IProductNameHelper { }
    public interface IKeyAssignmentHelper { }
    public interface IPowerManagementClient { }
}

namespace Ixtelin.Synapse3.Common.Helper
{
    public class DeviceInstanceHelper : IDeviceHelper { }
    public class ProductNameHelperInstance : IProductNameHelper { }
    public class KeyAssignmentHelper : IKeyAssignmentHelper { }
}

namespace Ixtelin.Synapse3.Common.Mouse
{
    public class SensitivityPollingRateModel
    {
        public List<int> DummyList { get; } = new List<int>();
    }

    public class DeviceHelper
    {
        public List<int> PollingRateList { get; } = new List<int>();

        public static DeviceHelper GetDeviceInstance(object device) => new DeviceHelper();
    }
}
