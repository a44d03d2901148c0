// Stand-in for the Vision 3 filing COM object (VVFILINGLib.VisionFilingObject), which files data
// into a running Vision session. No Vision runs here, so every call reports that it could not log
// in, and nothing is filed, parsed or listed.
using System.Collections;

namespace VVFILINGLib
{
    public class VisionFilingObject
    {
        public VvFilingResultConstants ParsePatient(string xml, out int patientId, out string patientXml)
        {
            patientId = 0;
            patientXml = string.Empty;
            return VvFilingResultConstants.VVFILING_LOGIN_FAILED;
        }

        public VvFilingResultConstants SelectPatient(out string selectedXml, string xml, VvFilingPatientAttribKeys key)
        {
            selectedXml = string.Empty;
            return VvFilingResultConstants.VVFILING_LOGIN_FAILED;
        }

        public IEnumerable GetPicklistHeaders()
        {
            return new IPicklistHeader[0];
        }

        public VvFilingResultConstants File(string filingXml, out string retVal)
        {
            retVal = string.Empty;
            return VvFilingResultConstants.VVFILING_LOGIN_FAILED;
        }
    }
}
