/*
 * Four camera modes with fixed integer values, three named by distance.
 */
namespace ShoulderCam;

internal enum CameraMode
{
    Near = 0,
    Medium = 1,
    Far = 2,
    FirstPerson = 3,
}
