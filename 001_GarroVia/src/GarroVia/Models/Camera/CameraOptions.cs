/*
 * Names which device camera to use: rear (value 0) or front (value 1).
 */
namespace GarroVia.Models.Camera
{
    public enum CameraOptions
    {
        Rear,
        Front
    }
}
