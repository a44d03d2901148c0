// Stand-in for the EMIS PCS PatientAccess_20100519 COM interface (type library EM_PACC), which
// QuasaVo uses. It carries the same calls as PatientAccess.
namespace EM_PACC
{
    public interface PatientAccess_20100519 : PatientAccess
    {
    }
}
