using System.Linq;
using System.Xml;
using ExtractCore.Patient;
using ExtractCore.Utility;

namespace Extract.Patient.Vision
{
    /// <summary>
    /// The logged-in Vision user as GetVisionUserDetails describes it. The fields carry the
    /// names of the Vision staff and user columns that GetUsers reads.
    /// </summary>
    public class UserVision : User
    {
        readonly string[] ADMIN_ROLES = new string[] { "Practice Manager", "Administrator" };

        public UserVision()
        {
        }

        public override void Inflate(XmlNode node)
        {
            // The id is the numeric staff id, the same value GetUsers gives each user, so the
            // current user can be matched in that list and checked for patient permission.
            _id = Xml.GetValue(node, "//staff_id");
            _username = Xml.GetValue(node, "//login_name");
            _password = string.Empty;
            _title = Xml.GetValue(node, "//title");
            _firstname = Xml.GetValue(node, "//forename1");
            _surname = Xml.GetValue(node, "//surname");
            _role = Xml.GetValue(node, "//role");
            _isAdmin = ADMIN_ROLES.Contains(_role);
        }
    }
}
