/*
 * Relays a camera device ID from browser script to .NET: script calls DeviceCaller on the helper,
 * which hands the deserialized Device to the constructor's callback.
 */
using System;
using Microsoft.JSInterop;

namespace FENVOTRO.Module.Blazor.Editors
{
    public class Device
    {
        public string DeviceID { get; set; }
    }

    public class CameraInvokeHelper
    {
        private Action<Device> action;

        public CameraInvokeHelper(Action<Device> action)
        {
            this.action = action;
        }
        [JSInvokable]
        public void DeviceCaller(Device device)
        {
            action(device);
        }
    }
}
