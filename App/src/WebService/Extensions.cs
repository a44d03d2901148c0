/*
 * Adds TriggerType.FromString, which maps a text name to a trigger type ignoring case. The value
 * it is called on is ignored, and unknown names give SAR.
 */
using System.CodeDom;
using App.WebService;

namespace App.WebService
{
    public static class Extensions
    {
        public static TriggerType FromString(this TriggerType aType, string aStrType)
        {
            if (aStrType.ToUpperInvariant() == "SAR") return TriggerType.SAR;
            if (aStrType.ToUpperInvariant() == "CONSULTATION") return TriggerType.Consultation;
            if (aStrType.ToUpperInvariant() == "TWOWAY") return TriggerType.TwoWay;

            return TriggerType.SAR;
        }
    }
}
