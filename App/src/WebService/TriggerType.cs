/*
 * Lists three trigger kinds, each pinned to an explicit integer value.
 */
namespace App.WebService
{
    public enum TriggerType
    {
        SAR = 0,
        Consultation = 1,
        TwoWay = 2
    }
}
