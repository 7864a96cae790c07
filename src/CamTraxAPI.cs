/*
 * Wraps a native tracking library in one shared object that holds a single native handle and
 * passes it to each imported call. A caller gets the object through Instance and opens the handle
 * with ConnectToCamTrax. It then reads tracked controllers, frame numbers and camera size, or
 * drives the display, overlay and controller images. Most public methods first check that the
 * handle is nonzero and throw otherwise; IsActive, CloseHandle and ConnectToCamTrax do not.
 * CloseHandle and the finalizer reset the handle to zero, so IsCamSpaceActive reads false until
 * the next connect.
 */
using System;
using System.Runtime.InteropServices;

namespace CamTraxAPIWrapper
{
    public class CamTraxAPI
    {
        /// <summary>
        /// Thrown by every guarded method whenever m_handle is zero, that is before a connect or
        /// after CloseHandle.
        /// </summary>
        private const string errMessage = "CamSpace is not initialized! You must first call ConnectToCamTrax(filename) before using CamSpace.";
        #region "Singleton Implementation"

        /// <summary>
        /// Volatile so the unlocked first check in Instance reads the latest reference written by
        /// another thread.
        /// </summary>
        private static volatile CamTraxAPI m_instance = null;

        /// <summary>
        /// Zero means no open connection; IsCamSpaceActive and every guard test this field, and
        /// only the native out parameter in ConnectToCamTrax makes it nonzero.
        /// </summary>
        private IntPtr m_handle = IntPtr.Zero;
        
        private CamTraxAPI() {
            m_handle = IntPtr.Zero;
        }

        /// <summary>
        /// Releases a handle still open at finalization, passing false so the native server keeps
        /// running.
        /// </summary>
        ~CamTraxAPI(){
            if(m_handle != IntPtr.Zero){
                CloseHandle(false);
            }
        }

        public bool IsCamSpaceActive { 
            get { return m_handle != IntPtr.Zero; }
        }

        /// <summary>
        /// Calls the native close without checking the handle, so it also runs when the handle is
        /// already zero; clearing the field afterwards is what makes later guarded calls throw.
        /// </summary>
        public void CloseHandle(bool shutdownServer){
            CTCloseHandle(m_handle, shutdownServer);
            m_handle = IntPtr.Zero;
        }

        // singleton
        public static CamTraxAPI Instance {
            get {
                // The unlocked check skips the lock once the instance exists; the second check
                // inside the lock stops two threads that both saw null from each creating an
                // instance.
                if (m_instance == null) {
                    lock (typeof(CamTraxAPI)) {
                        if (m_instance == null) {
                            m_instance = new CamTraxAPI();
                        }
                    }
                }
                return m_instance;
            }
        }

        #endregion

        #region "Connect and Settings Management"
        /// <summary>
        /// An open handle is closed first, leaving the server running; the new handle is written by
        /// the native call through out, so check the returned code against CAMTRAX_OK before using
        /// the wrapper.
        /// </summary>
        public CamTraxErrorCodes ConnectToCamTrax(string FileName){
            // Closing first keeps the out parameter below from overwriting a live handle, which
            // would then never be closed.
            if(IsCamSpaceActive){
                CloseHandle(false);
            }
            // The uint result is cast straight to the enum, so a value outside 0 to 5 keeps its
            // raw number instead of a named member.
            return (CamTraxErrorCodes)CTOpenHandleAndLoad(FileName, out m_handle);
        }

        /// <summary>
        /// Asks the native side rather than testing the local field, and has no guard, so a zero
        /// handle is passed through when not connected.
        /// </summary>
        public bool IsActive()
        {
            return CTIsActive(m_handle);
        }

        public int GetNumberOfObjects()
        {
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }        
            // The native byte widens to int, so the count ranges from 0 to 255.
            return CTGetNumberOfObjects(m_handle); 

        }

        public bool GetControllerPointer(int ControllerNumber,out bool Active,out bool Visible,
                                         out float X,out float Y,out float Z,
                                         out float Angle,out float LongAxis,out float ShortAxis,
                                         out float Quality,out uint AreaColor)
        {
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }                
            // Only a native result of exactly 1 gives true; 0 or any other byte gives false, while
            // the out values are still whatever the native call wrote.
            return (CTGetControllerPointer(m_handle, ControllerNumber, out Active, out Visible, out X,
                out Y, out Z, out Angle, out LongAxis, out ShortAxis, out Quality, out AreaColor) == 1);
        }

        public bool GetControllerOpticalFlow(int ControllerNumber,out float px,out float py,out float rotation){
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }                         
           // Same rule as GetControllerPointer: true only when the native byte equals 1.
           return (CTGetControllerOpticalFlow(m_handle, ControllerNumber, out px, out py,out rotation) == 1);
        }

        public void SetShowState(bool show, bool fullScreen){
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }        
            // No status comes back from the native call, so a failure cannot be seen here.
            CTSetShowState(m_handle, show, fullScreen);
        }

        public bool EnableOpticalFlow(bool enable){
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }                       
            // Returns true only when the native byte is 1.
            return (CTEnableOpticalFlow(m_handle,enable) == 1);
        }

        public uint GetFrameNumber()
        {
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }                               
            return CTGetFrameNumber(m_handle);
        }

        public bool GetControllerColor(int ControllerNumber, out uint Color)
        {
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }                        
            // Color is written by the native call; the result is true only for a native 1.
            return (CTGetControllerColor(m_handle, ControllerNumber, out Color) == 1);
        }

        public void GetCameraResolution(out uint width, out uint height)
        {
            if (!IsCamSpaceActive) {
                throw new Exception(errMessage);
            }                        
            // Both dimensions come only from the out parameters, since the native call returns
            // nothing.
            CTGetCameraResolution(m_handle, out width, out height);
        }

        public void DisplaySetOSDParams(bool ShowPosBlob, bool ShowPosMarked)
        {
            if (!IsCamSpaceActive) {
                throw new Exception(errMessage);
            }                                    
            CTDisplaySetOSDParams(m_handle, ShowPosBlob, ShowPosMarked);
        }
        #endregion

        #region "DLL Import Declarations"
        /// <summary>
        /// Unicode makes string arguments marshal as UTF-16, and SetLastError lets a caller read
        /// the native error with Marshal.GetLastWin32Error after a call; the wrapper itself never
        /// reads it.
        /// </summary>
        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern uint CTOpenHandleAndLoad(string filename, out IntPtr handle);

        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern bool CTIsActive(IntPtr Handle);

        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern byte CTGetNumberOfObjects(IntPtr Handle);

        /// <summary>
        /// The bool out parameters use default marshaling, a four-byte Win32 BOOL, while the byte
        /// result is compared with 1 by the wrapper.
        /// </summary>
        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern byte CTGetControllerPointer(IntPtr Handle,int ControllerNumber,out bool Active,out bool Visible,
                                                          out float X,out float Y,out float Z,out float Angle,out float LongAxis,
                                                          out float ShortAxis,out float Quality, out UInt32 AreaColor);

        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern byte CTGetControllerOpticalFlow(IntPtr Handle,int ControllerNumber,out float px,out float py, out float rotation);
        
        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern bool CTLoadSettings(IntPtr Handle,string fileName);
         
        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern void CTSetShowState(IntPtr Handle,bool show, bool fullScreen);

        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern byte CTEnableOpticalFlow(IntPtr Handle,bool enable);

        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern uint CTGetFrameNumber(IntPtr Handle);

        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern void CTGetCameraResolution(IntPtr Handle, out uint width, out uint height);

        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern byte CTGetControllerColor(IntPtr Handle,int ControllerNumber, out UInt32 Color);

        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern void CTDisplaySetOSDParams(IntPtr Handle, bool ShowPosBlob, bool ShowPosMarked);
        #endregion

        #region "File Handling"
        [DllImport("CamTraxAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void CTCloseHandle(IntPtr Handle, bool shutDownServer);
        #endregion

        #region "Image and OSD Handling"
        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern int CTImageLoadImageFile(IntPtr Handle,string fileName);
        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern int CTImageLoadImageBuffer(IntPtr Handle,uint[] buffer,int Width,int Height);
        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern bool CTImageSetOverlayImage(IntPtr handle,int Index);
        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern void CTImageSetOverlayBuffer(IntPtr Handle,uint[] buffer);
        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern bool CTImageSetControllerImage(IntPtr Handle,int ControllerNumber,int ImageIndex,float Scale,bool ScaleToController,bool Rotate);
        [DllImport("CamTraxAPI", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CTImageClearAllImages(IntPtr Handle);

        [DllImport("CamTraxAPI",CharSet=CharSet.Unicode,SetLastError=true)]
        private static extern bool CTOSDSetOpacity(IntPtr Handle,int percent);
        #endregion

        public int ImageLoadImageFile(string fileName) {
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }
            // Returns the native int unchanged; its meaning is left to the caller.
            return CTImageLoadImageFile(m_handle, fileName);
        }

        public int ImageLoadImageBuffer(uint[] buffer, int Width, int Height) {
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }                
            // The uint array is blittable, so it is pinned and passed as a pointer to its first
            // element for the length of the call.
            return CTImageLoadImageBuffer(m_handle, buffer, Width, Height);
        }
               

        public bool ImageSetOverlayImage(int Index) {
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }                
            // The native bool is returned as is, unlike the byte results elsewhere that are
            // compared with 1.
            return CTImageSetOverlayImage(m_handle, Index);
        }

        public void ImageSetOverlayBuffer(uint[] buffer) {
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }                
            // The buffer is passed with no size, so the native side decides how many elements it
            // reads.
            CTImageSetOverlayBuffer(m_handle, buffer);            
        }

        public bool ImageSetControllerImage(int ControllerNumber,int ImageIndex,float Scale,bool ScaleToController,bool Rotate) {
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }                            
            // All five arguments pass through unchanged; the native bool is the result.
            return CTImageSetControllerImage(m_handle, ControllerNumber, ImageIndex, Scale, ScaleToController, Rotate);            
        }

        public bool ImageClearAllImages() {
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }
            return CTImageClearAllImages(m_handle);
        }

        public bool OSDSetOpacity(int percent){
            if(!IsCamSpaceActive){
                throw new Exception(errMessage);
            }                        
            // The percent value is passed through with no range check here.
            return CTOSDSetOpacity(m_handle, percent);
        }
    }
}
