// Stand-in for the Vision 3 login COM object (VISIONLOGINCOMLib.VisionLogin), the sign-in to a
// running Vision session. No Vision runs here, so there is never a session: Login fails and there
// are no user details.
namespace VISIONLOGINCOMLib
{
    public class VisionLogin
    {
        public VisionLoginResultConstants Login()
        {
            return VisionLoginResultConstants.VISION_LOGIN_FAILED;
        }

        public void Logout()
        {
        }

        public string GetVisionUserDetails()
        {
            return string.Empty;
        }
    }
}
