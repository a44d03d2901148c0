// Stand-in for the Vision 3 filing COM library (VVFILINGLib): one picklist header.
namespace VVFILINGLib
{
    public interface IPicklistHeader
    {
        string Code { get; }
        string Description { get; }
    }
}
