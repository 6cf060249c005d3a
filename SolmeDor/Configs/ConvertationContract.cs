/*
 * Pairs a module string with an object-to-object delegate; both properties accept any value, null
 * included.
 */
namespace SolmeDor.Configs
{
    public class ConvertationContract
    {
        private string module;
        private System.Func<object, object> func;

        public string Module { get => module; set => module = value; }
        public System.Func<object, object> Func { get => func; set => func = value; }
    }
}
