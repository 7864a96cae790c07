/*
 * Result codes that ConnectToCamTrax casts from the native open call; zero means success.
 */
namespace CamTraxAPIWrapper {
    public enum CamTraxErrorCodes {
        CAMTRAX_OK = 0,
        CAMTRAX_ERROR = 1,
        CAMTRAX_CANNOT_START_SERVER = 2,
        CAMTRAX_INCOMPATIBLE_VERSION = 3,
        CAMTRAX_BUSY_WITH_OTHER_APPLICATION = 4,
        CAMTRAX_NO_CAMERA_DATA_FOUND = 5,
    }
}
