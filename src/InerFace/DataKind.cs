/*
 * Enumerates the five kinds a data value can be treated as.
 */
namespace InerFace
{
    public enum DataKind
    {
        Bool, WORD, DOUBLEWORD, SIGNWORD, STRING
    }
}
