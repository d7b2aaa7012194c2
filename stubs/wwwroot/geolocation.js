// Stand-in for the script of the browser geolocation package (not served here).
window.stubGeolocation = {
    getCurrentPosition: callback => {
        const done = (method, value) => callback.invokeMethodAsync(method, value).finally(() => callback.dispose());
        if (!navigator.geolocation) {
            done('OnError', { code: 2, message: 'Geolocation is not available in this browser' });
            return;
        }
        navigator.geolocation.getCurrentPosition(
            p => done('OnSuccess', { coords: { latitude: p.coords.latitude, longitude: p.coords.longitude, accuracy: p.coords.accuracy, altitude: p.coords.altitude } }),
            e => done('OnError', { code: e.code, message: e.message }));
    }
};
