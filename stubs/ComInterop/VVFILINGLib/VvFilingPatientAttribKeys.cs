// Stand-in for the Vision 3 filing COM library (VVFILINGLib): the key SelectPatient selects by.
namespace VVFILINGLib
{
    public enum VvFilingPatientAttribKeys
    {
        VVFILING_PATATR_ENTITY_ID
    }
}
