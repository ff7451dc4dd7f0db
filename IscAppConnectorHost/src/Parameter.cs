/*
 * One typed argument of a Request, carried as a type name and a value.
 */
namespace IscAppConnectorHost
{
    public class Parameter
    {
        public string Type;
        public object Value;
    }
}
