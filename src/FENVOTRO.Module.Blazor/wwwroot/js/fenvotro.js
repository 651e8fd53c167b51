// The browser side of the Blazor module, called through IJSRuntime by BarcodeInput, CameraPopup and NewObjectController.
// Barcodes are decoded with @zxing/library (wwwroot/lib/zxing.min.js, copied there by the build from node_modules).
(function () {
    const barcodeInputs = () => document.querySelectorAll('input.my-text-box, .my-text-box input');

    window.focusEditor = () => {
        const input = barcodeInputs()[0];
        if (input) input.focus();
        return '';
    };
    window.addBarkodCssClass = () => {
        document.querySelectorAll('.barkodLabel').forEach(label => label.parentElement.classList.add('barkod-item'));
        return '';
    };
    window.hide = () => {
        barcodeInputs().forEach(input => (input.closest('.barkod-item') || input.parentElement).style.display = 'none');
        return '';
    };
    window.NullText = () => {
        barcodeInputs().forEach(input => input.value = '');
        window.focusEditor();
    };

    function beep(frequency, milliseconds) {
        const audio = new (window.AudioContext || window.webkitAudioContext)();
        const oscillator = audio.createOscillator();
        oscillator.frequency.value = frequency;
        oscillator.connect(audio.destination);
        oscillator.start();
        oscillator.stop(audio.currentTime + milliseconds / 1000);
    }
    window.successBeep = () => beep(1200, 120);
    window.errorBeep = () => beep(300, 400);

    window.JSFunctions = {
        reader: null,
        StopCapture() {
            if (this.reader) this.reader.reset();
        }
    };

    // Opens the camera (the remembered device if it is there) and hands each barcode read to CameraDataCaller.
    window.init = async (deviceId, barcodeType, objectName, helper) => {
        const hints = new Map();
        if (barcodeType && ZXing.BarcodeFormat[barcodeType] !== undefined) {
            hints.set(ZXing.DecodeHintType.POSSIBLE_FORMATS, [ZXing.BarcodeFormat[barcodeType]]);
        }
        const reader = new ZXing.BrowserMultiFormatReader(hints);
        window.JSFunctions.reader = reader;
        const devices = await reader.listVideoInputDevices();
        if (devices.length === 0) return;
        const select = document.getElementById('sourceSelect');
        select.innerHTML = '';
        devices.forEach(device => select.add(new Option(device.label || device.deviceId, device.deviceId)));
        document.getElementById('sourceSelectPanel').style.display = devices.length > 1 ? 'block' : 'none';
        let current = devices.some(device => device.deviceId === deviceId) ? deviceId : devices[0].deviceId;
        const start = id => {
            current = id;
            select.value = id;
            reader.reset();
            reader.decodeFromVideoDevice(id, 'video', result => {
                if (!result) return;
                document.getElementById('result').textContent = result.getText();
                helper.invokeMethodAsync('CameraDataCaller', { barcode: result.getText(), deviceID: current });
                if (objectName === 'StokHareket') reader.reset();
            });
        };
        select.onchange = () => start(select.value);
        const switchButton = document.querySelector('.switch.button');
        if (switchButton) switchButton.onclick = () => start(devices[(devices.findIndex(d => d.deviceId === current) + 1) % devices.length].deviceId);
        start(current);
    };
})();
