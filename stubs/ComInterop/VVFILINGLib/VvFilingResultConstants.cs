// Stand-in for the Vision 3 filing COM library (VVFILINGLib): the result codes of filing calls.
namespace VVFILINGLib
{
    public enum VvFilingResultConstants
    {
        VVFILING_ALL_ITEMS_FILED,
        VVFILING_ERROR_CREATING_XML30_DOCUMENT,
        VVFILING_LOGIN_FAILED,
        VVFILING_LOGIN_SUCCESS,
        VVFILING_NO_ITEMS_FILED,
        VVFILING_SOME_ITEMS_FILED
    }
}
