/*
 * Contract that checks one string and answers true or false.
 */
namespace App.Checks
{
    internal interface IValidator
    {
        bool Validate(string value);
    }
}
