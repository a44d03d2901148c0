/*
 * Pairs an int type field with an InputUnion; C# structs default to sequential layout, so no
 * attribute is needed.
 */
namespace Extract.Utility
{
    public struct Input
    {
        public int type;
        public InputUnion u;
    }
}
