/*
 * Contract that maps one float coordinate pair to another pair.
 */
namespace App
{
    internal interface ICoordinateMapper
    {
        (float, float) Map(float x, float y);
    }
}
