// Does the Synapse 3 host's part for the keyboard module: a WPF application, the current device, then the module's jobs.
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Contract.Common;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.KeyboardViewModel;
using Ixtelin.Synapse3.Model;
using Unity;

namespace KeyboardExample
{
    public static class Program
    {
        /// <summary>
        /// WPF needs a single-threaded apartment thread to create the Application and dispatcher
        /// objects used below.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Creating the Application object sets Application.Current; the program never calls
            // Run on it.
            new Application();
            // Installs a dispatcher-based context on this thread so that
            // SynchronizationContext.Current, passed to the view model below, is not null.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            // This device is set as both the current device and the only plugged device before any
            // view model is built; in the stubs, ProfileViewModel reads PlugedDevices when it is
            // constructed.
            var device = new Device { Layout = (int)LayoutEnum.US, Product_ID = 660, Handle = 1 };
            var settings = ApplicationSetting.GetApplicationSettingInstance();
            settings.CurrentDevice = device;
            settings.PlugedDevices.Add(device);

            var keyboard = new KeyboardViewModel(new UnityContainer(), SynchronizationContext.Current, new SystemVgaClient(), new SystemLedPowerSettingsClient(), new Utility());
            keyboard.SelectedTabIndex = (int)ModuleShell.LeftMainTab.Customize;
            PrintHiddenKeys("Hidden keys", keyboard);
            // The two prints around this command list the hidden buttons once with HyperShift off
            // and once after its command runs with true.
            keyboard.HyperShiftCheckedCommand.Execute(true);
            PrintHiddenKeys("Hidden keys with HyperShift", keyboard);
            // The first view model is unloaded before the second one is built.
            keyboard.UnLoadedCommand.Execute(null);

            var macro = new KeyboardViewModel(true);
            Console.WriteLine($"Macro editor: {macro.ProfileVM.ProfileList.Count} profile(s), customize view model: {macro.CustomizeControlDataContext != null}");
        }

        /// <summary>
        /// Flattens every group's button list and prints the default value and assignment key of
        /// each hidden button, in group order; when no button is hidden, only the title line is
        /// printed.
        /// </summary>
        private static void PrintHiddenKeys(string title, KeyboardViewModel keyboard)
        {
            Console.WriteLine(title + ":");
            foreach (var button in keyboard.GroupList.SelectMany(group => group.ButtonList).Where(button => button.IsHidden))
                Console.WriteLine($"  {button.DefaultValue}: {button.AssignmentKey}");
        }
    }
}
