/*
 * Tests CamTraxAPI against a scene written to a new temp file for each test instance. Dispose
 * closes the handle and deletes the file. Each test opens a handle through Connect, which asserts
 * CAMTRAX_OK, and then checks results against the values in Scene. The tests cover connecting,
 * object, flow and frame reads, display calls, image ids, the exception thrown without a handle,
 * and false returns for bad indices.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace CamTraxAPIWrapper.Tests
{
    /// <summary>
    /// One class, so its tests run one at a time: the singleton and the stand-in engine are process-wide.
    /// </summary>
    public class CamTraxAPITests : IDisposable
    {
        /// <summary>
        /// Each object line gives, in order: active, visible, x, y, z, angle, long axis, short
        /// axis, quality, area colour, then flow x, flow y and rotation. For example, the second
        /// line yields -5, 6, 7, 90, 3, 2, 0.5 and 00FF00, and the first line's flow is 1.5, -2,
        /// 0.25.
        /// </summary>
        private const string Scene = "# two objects, the second one lost\ncamera 640 480\n\n" +
            "object 1 1 10 20 30 45 8 4 0.9 FF0000 1.5 -2 0.25\n" +
            "object 1 0 -5 6 7 90 3 2 0.5 00FF00 0 0 0\n";
        /// <summary>
        /// This is the exact message that every guarded member must throw once the handle is
        /// closed.
        /// </summary>
        private const string NotConnected = "CamSpace is not initialized! You must first call ConnectToCamTrax(filename) before using CamSpace.";

        private readonly CamTraxAPI api = CamTraxAPI.Instance;
        /// <summary>
        /// GetTempFileName creates an empty file, which the constructor then overwrites with Scene.
        /// </summary>
        private readonly string sceneFile = Path.GetTempFileName();

        public CamTraxAPITests()
        {
            File.WriteAllText(sceneFile, Scene);
        }

        public void Dispose()
        {
            // This also runs after tests that already closed the handle, so it closes a second
            // time there.
            api.CloseHandle(false);
            File.Delete(sceneFile);
        }

        private void Connect()
        {
            Assert.Equal(CamTraxErrorCodes.CAMTRAX_OK, api.ConnectToCamTrax(sceneFile));
        }

        [Fact]
        public void ConnectsAndDisconnects()
        {
            Connect();
            Connect(); // a second connect closes the open handle first
            Assert.True(api.IsCamSpaceActive);
            Assert.True(api.IsActive());

            api.CloseHandle(true);
            Assert.False(api.IsCamSpaceActive);
            Assert.False(api.IsActive());
        }

        [Fact]
        public void ReadsTrackedObjects()
        {
            Connect();
            Assert.Equal(2, api.GetNumberOfObjects());

            // Index 1 is the second object, which is active but not visible.
            Assert.True(api.GetControllerPointer(1, out bool active, out bool visible, out float x, out float y, out float z,
                out float angle, out float longAxis, out float shortAxis, out float quality, out uint areaColor));
            Assert.True(active);
            Assert.False(visible);
            Assert.Equal(new[] { -5f, 6f, 7f, 90f, 3f, 2f, 0.5f }, new[] { x, y, z, angle, longAxis, shortAxis, quality });
            // The area colour comes back as the raw 0x00FF00, with no alpha byte added.
            Assert.Equal(0x00FF00u, areaColor);

            Assert.True(api.GetControllerColor(0, out uint color));
            // Object 0's colour matches the area colour field of its scene line.
            Assert.Equal(0xFF0000u, color);
        }

        [Fact]
        public void ReadsOpticalFlow()
        {
            Connect();
            Assert.True(api.EnableOpticalFlow(true));

            Assert.True(api.GetControllerOpticalFlow(0, out float px, out float py, out float rotation));
            Assert.Equal(new[] { 1.5f, -2f, 0.25f }, new[] { px, py, rotation });
        }

        [Fact]
        public void ReadsCameraAndFrames()
        {
            Connect();
            api.GetCameraResolution(out uint width, out uint height);
            Assert.Equal((640u, 480u), (width, height));

            uint frame = api.GetFrameNumber();
            Thread.Sleep(100);
            // The frame counter must advance within 100 ms, so this test depends on timing.
            Assert.True(api.GetFrameNumber() > frame);
        }

        [Fact]
        public void ShowsWindowAndMarkers()
        {
            Connect();
            api.SetShowState(true, false);
            api.DisplaySetOSDParams(true, false);
            Assert.True(api.OSDSetOpacity(50));
        }

        [Fact]
        public void LoadsSetsAndClearsImages()
        {
            Connect();
            // Image ids are given in load order starting at 0, so the buffer load that follows
            // gets 1.
            Assert.Equal(0, api.ImageLoadImageFile(sceneFile));
            Assert.Equal(1, api.ImageLoadImageBuffer(new uint[] { 1, 2, 3, 4 }, 2, 2));
            Assert.True(api.ImageSetOverlayImage(1));
            Assert.True(api.ImageSetControllerImage(0, 0, 1.5f, true, false));
            // The buffer size of 640 * 480 matches the camera line in Scene.
            api.ImageSetOverlayBuffer(new uint[640 * 480]);

            Assert.True(api.ImageClearAllImages());
            // After clearing, id 0 is no longer valid, so setting it fails.
            Assert.False(api.ImageSetOverlayImage(0));
        }

        [Fact]
        public void EveryMemberButIsActiveThrowsWithoutHandle()
        {
            Connect();
            api.CloseHandle(false);
            // IsActive is left out because it returns false instead of throwing.
            var members = new Action[] {
                () => api.GetNumberOfObjects(),
                () => api.GetControllerPointer(0, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _),
                () => api.GetControllerColor(0, out _),
                () => api.EnableOpticalFlow(true),
                () => api.GetControllerOpticalFlow(0, out _, out _, out _),
                () => api.GetCameraResolution(out _, out _),
                () => api.GetFrameNumber(),
                () => api.SetShowState(true, false),
                () => api.DisplaySetOSDParams(true, true),
                () => api.OSDSetOpacity(50),
                () => api.ImageLoadImageFile(sceneFile),
                () => api.ImageLoadImageBuffer(new uint[1], 1, 1),
                () => api.ImageSetOverlayImage(0),
                () => api.ImageSetOverlayBuffer(new uint[1]),
                () => api.ImageSetControllerImage(0, 0, 1, false, false),
                () => api.ImageClearAllImages(),
            };
            // Assert.Throws<Exception> requires exactly Exception, not a derived type.
            Assert.All(members, member => Assert.Equal(NotConnected, Assert.Throws<Exception>(member).Message));
            Assert.False(api.IsActive());
        }

        [Fact]
        public void FailedConnectLeavesNoHandle()
        {
            Connect();
            // A missing file returns CAMTRAX_ERROR and also drops the handle from the earlier
            // connect.
            Assert.Equal(CamTraxErrorCodes.CAMTRAX_ERROR, api.ConnectToCamTrax(sceneFile + ".missing"));
            Assert.False(api.IsCamSpaceActive);
        }

        [Fact]
        public void NativeZeroGivesFalse()
        {
            Connect();
            // Index 2 is past both objects, and -1 is below zero. Flow was never enabled here, and
            // no images have been loaded.
            Assert.False(api.GetControllerPointer(2, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _));
            Assert.False(api.GetControllerColor(-1, out _));
            Assert.False(api.GetControllerOpticalFlow(0, out _, out _, out _));
            Assert.False(api.ImageSetControllerImage(0, 0, 1, false, false));
        }
    }
}
