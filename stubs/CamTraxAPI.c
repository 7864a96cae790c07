/* Stand-in for the native tracking engine, its camera and its display: not the engine.
 * It answers the calls of src/CamTraxAPI.cs from a scene file (format in README.md) so that the
 * wrapper runs on a machine without the engine; the window, markers and images are only printed.
 * CamTraxAPI.targets builds it into libCamTraxAPI.so beside the program that uses the wrapper.
 * Marshalling: strings are UTF-16, every C# bool is a 4-byte int, the handle is a pointer. */
#include <iconv.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>

#define MAX_OBJECTS 255

typedef struct {
    int active, visible;
    float x, y, z, angle, longAxis, shortAxis, quality;
    uint32_t color;
    float flowX, flowY, rotation;
} object_t;

static struct {
    int open, flow, images, count;
    uint32_t width, height;
    struct timespec start;
    object_t objects[MAX_OBJECTS];
} scene;

/* Printed lines go to stdout at once, so they stay in order with the program's own output. */
static void say(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    vprintf(format, args);
    va_end(args);
    fflush(stdout);
}

static FILE *open_utf16(const uint16_t *name)
{
    char path[4096] = "";
    char *in = (char *)name, *out = path;
    size_t inLeft = 0, outLeft = sizeof path - 1;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    while (name[inLeft / 2]) inLeft += 2;
    iconv(cd, &in, &inLeft, &out, &outLeft);
    iconv_close(cd);
    *out = 0;
    return fopen(path, "r");
}

static object_t *object(void *handle, int index)
{
    return handle == &scene && scene.open && index >= 0 && index < scene.count ? &scene.objects[index] : NULL;
}

static int loaded(int image) { return image >= 0 && image < scene.images; }

/* Lines other than "camera" and "object" lines, such as blank lines and # comments, are skipped. */
uint32_t CTOpenHandleAndLoad(const uint16_t *fileName, void **handle)
{
    char line[512];
    int camera = 0;
    FILE *file;
    *handle = NULL;
    if (scene.open) return 4; /* one session at a time: the camera stays held until its handle is closed */
    file = open_utf16(fileName);
    memset(&scene, 0, sizeof scene);
    if (!file) return 1;
    while (fgets(line, sizeof line, file)) {
        object_t *o = &scene.objects[scene.count];
        if (sscanf(line, " camera %u %u", &scene.width, &scene.height) == 2) camera = 1;
        else if (scene.count < MAX_OBJECTS &&
                 sscanf(line, " object %d %d %f %f %f %f %f %f %f %x %f %f %f", &o->active, &o->visible,
                        &o->x, &o->y, &o->z, &o->angle, &o->longAxis, &o->shortAxis, &o->quality,
                        &o->color, &o->flowX, &o->flowY, &o->rotation) == 13) scene.count++;
    }
    fclose(file);
    if (!camera) return 5;
    scene.open = 1;
    clock_gettime(CLOCK_MONOTONIC, &scene.start);
    *handle = &scene;
    return 0;
}

int CTIsActive(void *handle) { return handle == &scene && scene.open; }

void CTCloseHandle(void *handle, int shutDownServer)
{
    if (handle == &scene) memset(&scene, 0, sizeof scene);
    say("engine: handle closed, server %s\n", shutDownServer ? "shut down" : "left running");
}

unsigned char CTGetNumberOfObjects(void *handle) { return (unsigned char)scene.count; }

unsigned char CTGetControllerPointer(void *handle, int index, int *active, int *visible, float *x, float *y,
                                     float *z, float *angle, float *longAxis, float *shortAxis, float *quality,
                                     uint32_t *color)
{
    object_t none = {0}, *o = object(handle, index);
    if (!o) o = &none;
    *active = o->active; *visible = o->visible; *x = o->x; *y = o->y; *z = o->z; *angle = o->angle;
    *longAxis = o->longAxis; *shortAxis = o->shortAxis; *quality = o->quality; *color = o->color;
    return o != &none;
}

unsigned char CTGetControllerColor(void *handle, int index, uint32_t *color)
{
    object_t *o = object(handle, index);
    *color = o ? o->color : 0;
    return o != NULL;
}

unsigned char CTEnableOpticalFlow(void *handle, int enable)
{
    scene.flow = enable;
    return 1;
}

unsigned char CTGetControllerOpticalFlow(void *handle, int index, float *px, float *py, float *rotation)
{
    object_t none = {0}, *o = scene.flow ? object(handle, index) : NULL;
    if (!o) o = &none;
    *px = o->flowX; *py = o->flowY; *rotation = o->rotation;
    return o != &none;
}

void CTGetCameraResolution(void *handle, uint32_t *width, uint32_t *height)
{
    *width = scene.width;
    *height = scene.height;
}

/* The camera runs at 30 frames a second from the connect on. */
uint32_t CTGetFrameNumber(void *handle)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (uint32_t)((now.tv_sec - scene.start.tv_sec) * 30 + (now.tv_nsec - scene.start.tv_nsec) * 30 / 1000000000);
}

void CTSetShowState(void *handle, int show, int fullScreen)
{
    say("engine: window %s%s\n", show ? "shown" : "hidden", show && fullScreen ? ", full screen" : "");
}

void CTDisplaySetOSDParams(void *handle, int showPosBlob, int showPosMarked)
{
    say("engine: markers: blob positions %s, marked positions %s\n", showPosBlob ? "on" : "off",
        showPosMarked ? "on" : "off");
}

int CTOSDSetOpacity(void *handle, int percent)
{
    if (percent < 0 || percent > 100) return 0;
    say("engine: markers at %d%% opacity\n", percent);
    return 1;
}

/* The stand-in does not decode images: a file that opens counts as a loaded image. */
int CTImageLoadImageFile(void *handle, const uint16_t *fileName)
{
    FILE *file = open_utf16(fileName);
    if (!file) return -1;
    fclose(file);
    return scene.images++;
}

int CTImageLoadImageBuffer(void *handle, const uint32_t *buffer, int width, int height)
{
    return buffer && width > 0 && height > 0 ? scene.images++ : -1;
}

int CTImageSetOverlayImage(void *handle, int index)
{
    if (!loaded(index)) return 0;
    say("engine: overlay shows image %d\n", index);
    return 1;
}

void CTImageSetOverlayBuffer(void *handle, const uint32_t *buffer)
{
    uint32_t i, set = 0;
    for (i = 0; buffer && i < scene.width * scene.height; i++) set += buffer[i] != 0;
    say("engine: overlay buffer of %u x %u, %u pixels set\n", scene.width, scene.height, set);
}

int CTImageSetControllerImage(void *handle, int controller, int imageIndex, float scale, int scaleToController,
                              int rotate)
{
    if (!object(handle, controller) || !loaded(imageIndex)) return 0;
    say("engine: image %d drawn on object %d, scale %g%s%s\n", imageIndex, controller, scale,
        scaleToController ? ", scaled to the object" : "", rotate ? ", turned with it" : "");
    return 1;
}

int CTImageClearAllImages(void *handle)
{
    scene.images = 0;
    return 1;
}
