// Stand-in for the device half of Xamarin.Essentials: the platform build that replaces the
// package's reference assembly on a phone. The GPS fix is RENRALIX_UBICACION ("lat,lon"); the
// launcher is the phone's browser and prints the address it opens.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var fijo = Environment.GetEnvironmentVariable("RENRALIX_UBICACION");
            if (string.IsNullOrEmpty(fijo))
                return Task.FromResult<Location>(null);
            var partes = fijo.Split(',');
            return Task.FromResult(new Location
            {
                Latitude = double.Parse(partes[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(partes[1], CultureInfo.InvariantCulture)
            });
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("Abriendo: " + uri);
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : Exception { }
    public class FeatureNotEnabledException : Exception { }
    public class PermissionException : Exception { }
}
