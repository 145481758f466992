// In-app notifications over SignalR, and this device's Web Push subscription (a browser, or the
// portal installed as an app).
window.PeachNotifications = (function () {
    const state = {
        supported: 'serviceWorker' in navigator && 'PushManager' in window,
        permission: window.Notification ? Notification.permission : 'denied',
        subscribed: false,
        installedApp: window.matchMedia('(display-mode: standalone)').matches
    };
    const registration = state.supported ? navigator.serviceWorker.register('/sw.js') : Promise.reject(new Error('unsupported'));
    const ready = registration.then(r => r.pushManager.getSubscription()).then(s => { state.subscribed = !!s; }).catch(() => { });

    function post(url, data) {
        return fetch(url, {
            method: 'POST',
            headers: { 'Content-Type': 'application/json', 'RequestVerificationToken': $('input[name="__RequestVerificationToken"]').val() },
            body: JSON.stringify(data)
        }).then(r => { if (!r.ok) throw new Error(r.statusText); });
    }

    async function enableBrowserPush() {
        state.permission = await Notification.requestPermission();
        if (state.permission !== 'granted') throw new Error(state.permission);
        const key = await (await fetch('/Notifications/PublicKey')).text();
        const subscription = await (await registration).pushManager.subscribe({ userVisibleOnly: true, applicationServerKey: key });
        await post('/Notifications/Subscribe', Object.assign(subscription.toJSON(), { installedApp: state.installedApp, label: navigator.platform }));
        state.subscribed = true;
    }

    async function disableBrowserPush() {
        const subscription = await (await registration).pushManager.getSubscription();
        if (subscription) {
            await post('/Notifications/Unsubscribe', { endpoint: subscription.endpoint, keys: {} });
            await subscription.unsubscribe();
        }
        state.subscribed = false;
    }

    const hub = new signalR.HubConnectionBuilder().withUrl('/hubs/notifications').withAutomaticReconnect().build();
    hub.on('ReceiveNotification', n => Swal.fire({
        toast: true, position: 'top-end', icon: 'info', title: n.title, text: n.message,
        timer: 6000, timerProgressBar: true, showConfirmButton: !!n.targetUrl, confirmButtonText: '→'
    }).then(r => { if (r.isConfirmed) location.href = n.targetUrl; }));
    hub.start();

    return {
        getPushState: () => state,
        pushStateReady: () => ready,
        enableBrowserPush: enableBrowserPush,
        disableBrowserPush: disableBrowserPush
    };
})();
