/*
 * Mutable struct of one int and six strings; assignment copies it, default strings null.
 */
namespace App
{
    internal struct Record
    {
        public int Number;

        public string Prefix;

        public string Suffix;

        public string Label;

        public string Tag;

        public string Caption;

        public string Note;
    }
}
