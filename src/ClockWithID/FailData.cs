/*
 * Holds a function name and its error text, both starting empty.
 */
namespace ClockWithID
{
    public class FailData
    {
        public string function = "";
        public string error = "";
    }
}
