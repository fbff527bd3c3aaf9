/*
 * Contract that receives progress as one integer value per call.
 */
namespace App
{
    internal interface IProgressReporter
    {
        void Report(int value);
    }
}
