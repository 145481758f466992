// Service worker: shows Web Push notifications and opens their page when clicked.
self.addEventListener('push', event => {
    const n = event.data ? event.data.json() : {};
    event.waitUntil(self.registration.showNotification(n.title || 'Peach', {
        body: n.message,
        tag: n.tag || undefined,
        data: { url: n.url }
    }));
});

self.addEventListener('notificationclick', event => {
    event.notification.close();
    if (event.notification.data && event.notification.data.url) {
        event.waitUntil(clients.openWindow(event.notification.data.url));
    }
});
