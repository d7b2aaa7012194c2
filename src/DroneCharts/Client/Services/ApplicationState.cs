namespace DroneCharts.Client
{
    /// <summary>State shared by the pages: whether a call to the server is running.</summary>
    public class ApplicationState
    {
        public bool IsLoading { get; private set; }

        public event Action StateChanged;

        public void SetLoading(bool isLoading)
        {
            IsLoading = isLoading;
            StateChanged?.Invoke();
        }
    }
}
