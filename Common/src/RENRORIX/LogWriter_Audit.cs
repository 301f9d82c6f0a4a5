/*
 * Declares an empty audit log writer type with only a parameterless constructor.
 */
namespace RENRORIX
{
    public class LogWriter_Audit
    {
        public LogWriter_Audit()
        {
        }
    }
}
