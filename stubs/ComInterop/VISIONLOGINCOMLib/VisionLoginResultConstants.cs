// Stand-in for the Vision 3 login COM library (VISIONLOGINCOMLib): the result of VisionLogin.Login.
namespace VISIONLOGINCOMLib
{
    public enum VisionLoginResultConstants
    {
        VISION_LOGIN_FAILED = 0,
        VISION_LOGIN_SUCCESS = 1
    }
}
