/*
 * Checks the plugin against the two simulated wheels. It covers the entry's device list and its
 * packed serial;port string, and the data service's rules for opening, moving and closing. It also
 * covers the SDK's JSON action list and its numeric calls, and, for each option kind, the read,
 * save, cancel and profile-load round trip. xUnit creates a new DataServiceTests instance for each
 * test, so every test gets a fresh service, and Dispose closes it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Thorlabs.FW102C.Plugin.Localization;
using Thorlabs.FW102C.Plugin.Model;
using Thorlabs.FW102C.Plugin.Model.Abstract;
using Thorlabs.FW102C.Plugin.Plugin;
using Thorlabs.PluginInterfaces;
using Xunit;

namespace Thorlabs.FW102C.Tests
{
    public class DeviceListingTests
    {
        [Fact]
        public void ListsBothWheelsWithTheirDescriptors()
        {
            var entry = new FW102CPluginEntry();

            var devices = entry.GetAvailableDevices();
            Assert.Equal(new[] { "SIM-6", "SIM-12" }, devices.Select(d => d.SerialNumber));
            Assert.Equal("Filter wheel 12 positions", devices[1].Product);
            Assert.Equal("Simulated", devices[1].Manufactory);
            Assert.Equal("SIM2", devices[1].Port);

            // The out overload returns 0 and packs the list as serial;port pairs joined by commas,
            // in the same order as the list.
            Assert.Equal(0, entry.GetAvailableDevices(out string pairs));
            Assert.Equal("SIM-6;SIM1,SIM-12;SIM2", pairs);
        }
    }

    public class DataServiceTests : IDisposable
    {
        private readonly FW102CDataService _service = new FW102CDataService();

        public void Dispose()
        {
            _service.TryCloseDevice();
        }

        [Fact]
        public void OpensOnlyListedWheelsMovesWithinRangeAndCloses()
        {
            // SIM-99 is not a listed wheel, so opening it fails and the service stays
            // disconnected.
            Assert.Equal(FW102CDataService.ERROR, _service.TryOpenDevice("SIM-99"));
            Assert.False(_service.IsConnected);

            Assert.Equal(FW102CDataService.SUCCESS, _service.TryOpenDevice("SIM-6"));
            Assert.True(_service.IsConnected);
            _service.SetPosition(4);
            Assert.Equal(4, _service.GetPosition());
            // Position 7 lies past the six-position wheel, so SetPosition throws and the wheel
            // stays at 4.
            Assert.ThrowsAny<Exception>(() => _service.SetPosition(7));
            Assert.Equal(4, _service.GetPosition());

            Assert.Equal(FW102CDataService.SUCCESS, _service.TryCloseDevice());
            Assert.False(_service.IsConnected);
            // Once the device is closed, reading the position throws instead of returning the last
            // value.
            Assert.ThrowsAny<Exception>(() => _service.GetPosition());
        }

        [Fact]
        public void SdkListsPositionActionsBoundedByTheOpenWheel()
        {
            // The SDK builds its actions from the open wheel, so the wheel is opened first; the
            // SetPosition bounds of 1 to 6 come from its six positions.
            _service.TryOpenDevice("SIM-6");
            var sdk = new FW102CSDK(_service);

            var actions = JsonConvert.DeserializeObject<List<DeviceAction>>(sdk.GetActions());
            Assert.Equal(new[] { "GetPosition", "SetPosition" }, actions.Select(a => a.Name).OrderBy(n => n));
            var position = actions.Single(a => a.Name == "SetPosition").Parameters.Single();
            Assert.Equal(1, position.Min);
            Assert.Equal(6, position.Max);
            Assert.Equal(BaseType.Int, actions.Single(a => a.Name == "GetPosition").ReturnType);

            // The SDK takes a double; 3.9 reads back as position 3, so the fraction is dropped,
            // not rounded.
            sdk.InvokeNonQueryAction("SetPosition", 3.9);
            sdk.InvokeQueryAction("GetPosition", out double read);
            Assert.Equal(3, read);
            // An action name the SDK does not know leaves 0 in the out value instead of throwing.
            sdk.InvokeQueryAction("GetTemperature", out double unknown);
            Assert.Equal(0, unknown);
        }

        [Theory]
        [InlineData(typeof(FW102CSpeedOption))]
        [InlineData(typeof(FW102CTriggerOption))]
        [InlineData(typeof(FW102CSensorOption))]
        public void OptionsReadSaveCancelAndLoadTheDeviceMode(Type kind)
        {
            _service.TryOpenDevice("SIM-12");
            var optionKind = (OptionBase)Activator.CreateInstance(kind);
            var option = new FW102COption(optionKind);
            // Every mode of every option kind must carry a text key and a tooltip key other than
            // Empty.
            Assert.All(option.Sources, mode => Assert.NotEqual(PluginLocalziationKey.Empty, mode.ContentKey));
            Assert.All(option.Sources, mode => Assert.NotEqual(PluginLocalziationKey.Empty, mode.ToolTipKey));
            var first = option.Sources[0].Value;
            var second = option.Sources[1].Value;
            // The device is set to the first mode before Init, so the next assertion shows that
            // Init reads the device's current mode.
            optionKind.SetOptionValue(_service, first);

            option.Init(_service);
            Assert.Equal(first, option.Current.Value);

            // Saving with true writes the selected mode to the device.
            option.Current = option.Sources[1];
            option.SaveCancelConfig(true);
            Assert.Equal(second, optionKind.GetOptionValue(_service));

            // Cancelling with false puts Current back to the last saved mode and leaves the device
            // as it was.
            option.Current = option.Sources[0];
            option.SaveCancelConfig(false);
            Assert.Equal(second, option.Current.Value);
            Assert.Equal(second, optionKind.GetOptionValue(_service));

            // LoadProfile takes the mode's name as text, sets both the device and Current, and
            // returns true.
            Assert.True(option.LoadProfile(first.ToString()));
            Assert.Equal(first, optionKind.GetOptionValue(_service));
            Assert.Equal(first, option.Current.Value);

            // An unknown name returns false and changes neither the device nor Current.
            Assert.False(option.LoadProfile("NoSuchMode"));
            Assert.Equal(first, optionKind.GetOptionValue(_service));
            Assert.Equal(first, option.Current.Value);
        }
    }
}
