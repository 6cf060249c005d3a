/*
 * Concrete registry in which the first contract added under a name wins, later ones are silently
 * ignored, and failed lookups return an identity function.
 */
using System;

namespace SolmeDor.Configs
{
    public class DefaultConvertationConfig : ConvertationConfig
    {
        public override void AddContract(string name, string module, Func<object, object> func)
        {
            if (!ContainsKey(name))
            {
                Add(name, new ConvertationContract { Module = module, Func = func });
            }
        }

        public override Func<object, object> GetContract(string name, string module)
        {
            if (ContainsKey(name))
            {
                var contract = this[name];
                // An empty Module matches any requested module. A name registered for a different
                // module falls through to the identity function, just like an unknown name.
                if (contract.Module == module || contract.Module == String.Empty)
                    return contract.Func;
            }
            return _ => _;
        }
    }
}
