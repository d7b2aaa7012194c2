// Stand-in for the browser geolocation package behind IGeolocationService (not served here): the
// browser's navigator.geolocation through wwwroot/geolocation.js.
using Microsoft.JSInterop;

namespace DroneCharts.Client.Models
{
    public class GeolocationCoordinates
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Accuracy { get; set; }

        public double? Altitude { get; set; }
    }

    public class GeolocationPosition
    {
        public GeolocationCoordinates Coords { get; set; }
    }

    public class GeolocationPositionError
    {
        public int Code { get; set; }

        public string Message { get; set; }
    }

    public interface IGeolocationService
    {
        /// <summary>Asks the browser for its position; exactly one of the callbacks is called with the answer.</summary>
        void GetCurrentPosition(Action<GeolocationPosition> success, Action<GeolocationPositionError> error);
    }

    public class GeolocationService : IGeolocationService
    {
        private readonly IJSRuntime _jsRuntime;

        public GeolocationService(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        public void GetCurrentPosition(Action<GeolocationPosition> success, Action<GeolocationPositionError> error)
        {
            var callback = DotNetObjectReference.Create(new Callback(success, error));
            _ = _jsRuntime.InvokeVoidAsync("stubGeolocation.getCurrentPosition", callback).AsTask();
        }

        private class Callback
        {
            private readonly Action<GeolocationPosition> _success;
            private readonly Action<GeolocationPositionError> _error;

            public Callback(Action<GeolocationPosition> success, Action<GeolocationPositionError> error)
            {
                _success = success;
                _error = error;
            }

            [JSInvokable]
            public void OnSuccess(GeolocationPosition position) => _success(position);

            [JSInvokable]
            public void OnError(GeolocationPositionError error) => _error(error);
        }
    }
}
