/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace NextHostSrv {
    public class Capabilities
    {
        public Capabilities()
        {

        }
    }
}
