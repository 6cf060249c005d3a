/*
 * Abstract registry of conversion functions, each stored under a name and tied to a module, with
 * the dictionary itself as storage.
 */
using System;
using System.Collections.Generic;

namespace SolmeDor.Configs
{
    public abstract class ConvertationConfig : Dictionary<string, ConvertationContract>
    {
        public abstract void AddContract(string name, string module, Func<Object, Object> func);

        public abstract Func<Object, Object> GetContract(string name, string module);
    }
}
