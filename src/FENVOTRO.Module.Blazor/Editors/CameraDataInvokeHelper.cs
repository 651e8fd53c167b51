/*
 * Relays barcode readings from browser script to .NET: script calls CameraDataCaller on the
 * helper, which passes the deserialized Barcode and DeviceID to the constructor's callback.
 */
using System;
using Microsoft.JSInterop;

namespace FENVOTRO.Module.Blazor.Editors
{
    public class CameraData
    {
        public string Barcode { get; set; }
        public string DeviceID { get; set; }
    }

    public class CameraDataInvokeHelper
    {
        private Action<CameraData> action;

        public CameraDataInvokeHelper(Action<CameraData> action)
        {
            this.action = action;
        }

        [JSInvokable]
        public void CameraDataCaller(CameraData param)
        {
            action(param);
        }
    }
}
