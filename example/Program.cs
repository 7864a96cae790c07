/*
 * Runs one session against the CamTraxAPI singleton, with the scene file as the first argument and
 * an image file as the second. A failed connect ends the run with exit code 1 before any other
 * call. After connecting, it reads the camera size and frame number, then each object's pointer
 * data and colour. It then switches optical flow on and reads each object's flow. Finally it sets
 * display options and loads, sets and clears images, and closes the handle. The object count is
 * read once and drives both loops.
 */
using System;
using System.Drawing;
using CamTraxAPIWrapper;

// Connects to the engine with a scene file, reads what it tracks, shows its window and sets images.
if (args.Length != 2) {
    Console.WriteLine("usage: dotnet run --project example -- SCENEFILE IMAGEFILE");
    return 1;
}
CamTraxAPI api = CamTraxAPI.Instance;
CamTraxErrorCodes code = api.ConnectToCamTrax(args[0]);
Console.WriteLine($"connect: {code}");
// Any result other than CAMTRAX_OK stops here, because the other members are only used once a
// handle is open.
if (code != CamTraxErrorCodes.CAMTRAX_OK) {
    Console.WriteLine($"could not connect to the engine with {args[0]}");
    return 1;
}

// The width and height read here also size the overlay buffer below, at one uint per pixel.
api.GetCameraResolution(out uint width, out uint height);
Console.WriteLine($"camera: {width} x {height}, frame {api.GetFrameNumber()}");

int count = api.GetNumberOfObjects();
for (int i = 0; i < count; i++) {
    TrackedObject o = new TrackedObject();
    api.GetControllerPointer(i, out o.Active, out o.Visible, out o.X, out o.Y, out o.Z, out o.Angle,
                             out o.LongAxis, out o.ShortAxis, out o.Quality, out uint areaColor);
    // FromArgb(255, …) forces full opacity whatever the top byte of areaColor holds. For example,
    // 0x00FF00 gives opaque green instead of a fully transparent colour.
    o.OverlayColor = Color.FromArgb(255, Color.FromArgb((int)areaColor));
    api.GetControllerColor(i, out uint color);
    // X6 prints the colour in hex with at least six digits, so 0xFF0000 shows as FF0000.
    Console.WriteLine($"object {i}: active {o.Active}, visible {o.Visible}, at ({o.X}, {o.Y}, {o.Z}), angle {o.Angle}, " +
                      $"axes {o.LongAxis} x {o.ShortAxis}, quality {o.Quality}, overlay {o.OverlayColor}, colour {color:X6}");
}

// Flow is switched on before the loop, because in the tests reading flow without this returns
// false.
Console.WriteLine($"optical flow on: {api.EnableOpticalFlow(true)}");
for (int i = 0; i < count; i++) {
    api.GetControllerOpticalFlow(i, out float px, out float py, out float rotation);
    Console.WriteLine($"object {i}: moves ({px}, {py}), turns {rotation}");
}

api.SetShowState(true, false);
api.DisplaySetOSDParams(true, true);
Console.WriteLine($"opacity set: {api.OSDSetOpacity(75)}");

int image = api.ImageLoadImageFile(args[1]);
// The array holds four pixels for a 2 by 2 image.
int buffer = api.ImageLoadImageBuffer(new uint[] { 0xFFFFFFFF, 0, 0, 0xFFFFFFFF }, 2, 2);
Console.WriteLine($"images loaded: {image} from {args[1]}, {buffer} from a buffer");
Console.WriteLine($"overlay set: {api.ImageSetOverlayImage(image)}");
// The id returned by the buffer load is pinned to object 0, which the scene must contain.
Console.WriteLine($"image pinned to object 0: {api.ImageSetControllerImage(0, buffer, 1, true, true)}");
// The array is one uint per pixel, and Array.Fill sets only its first width entries. At 640 by 480
// that is 640 of 307200, and the rest stay 0.
uint[] overlay = new uint[width * height];
Array.Fill(overlay, 0x80FF0000u, 0, (int)width);
api.ImageSetOverlayBuffer(overlay);
Console.WriteLine($"images cleared: {api.ImageClearAllImages()}");

api.CloseHandle(true);
return 0;
