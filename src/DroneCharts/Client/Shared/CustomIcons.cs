namespace DroneCharts.Client.Shared
{
    public static class CustomIcons
    {
        /// <summary>The logo: blank placeholder art in a 500 by 500 box.</summary>
        public const string BlazorHero = "<rect width=\"500\" height=\"500\" fill=\"none\"/>";
    }
}
