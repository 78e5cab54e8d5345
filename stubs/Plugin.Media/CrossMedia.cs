// Stand-in for Plugin.Media (Xam.Plugin.Media, not served here): the camera. Photos are supported
// only while RENRALIX_CAMARA names a picture; a photo is a copy of it saved as Directory/Name in the
// app's data folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        readonly string _ruta;
        public MediaFile(string ruta) { _ruta = ruta; }
        public Stream GetStream() => new MemoryStream(File.ReadAllBytes(_ruta));
    }

    public class Camara
    {
        static string Imagen => Environment.GetEnvironmentVariable("RENRALIX_CAMARA");

        public Task<bool> Initialize() => Task.FromResult(true);
        public bool IsTakePhotoSupported => File.Exists(Imagen);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!IsTakePhotoSupported)
                return Task.FromResult<MediaFile>(null);
            var carpeta = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), options.Directory ?? "");
            Directory.CreateDirectory(carpeta);
            var destino = System.IO.Path.Combine(carpeta, options.Name);
            File.Copy(Imagen, destino, true);
            return Task.FromResult(new MediaFile(destino));
        }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static Camara Current { get; } = new Camara();
    }
}
