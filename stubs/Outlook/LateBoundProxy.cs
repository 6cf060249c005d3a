// Stand-in for the Outlook host's object model: stands in for COM's late binding (IDispatch).
// The add-in declares its own CommandBar and CommandBarControls interfaces, which this library
// cannot see; as under COM, an object handed out through this proxy can be cast to any
// interface, and each call is dispatched to the real object by member name and argument count.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Microsoft.Office.Core
{
    internal sealed class LateBoundProxy : RealProxy, IRemotingTypeInfo
    {
        private readonly object _target;

        private LateBoundProxy(object target, Type interfaceType)
            : base(interfaceType)
        {
            _target = target;
        }

        public string TypeName
        {
            get { return _target.GetType().FullName; }
            set { }
        }

        internal static object Wrap(object target)
        {
            return Wrap(target, typeof(_IMsoOleAccDispObj));
        }

        internal static object Wrap(object target, Type interfaceType)
        {
            return new LateBoundProxy(target, interfaceType).GetTransparentProxy();
        }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInterface || fromType == typeof(object);
        }

        /// <summary>
        /// Missing arguments take the target parameter's default; a result that does not
        /// implement the interface the caller expects is handed out late bound too; the target's
        /// own exception is what the caller sees.
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            try
            {
                var method = (MethodInfo)call.MethodBase;
                var args = call.Args;
                var result = dispatch(method, args);
                var expected = method.ReturnType;
                if (result != null && expected.IsInterface && !expected.IsInstanceOfType(result))
                    result = Wrap(result, expected);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException ex)
            {
                return new ReturnMessage(ex.InnerException ?? ex, call);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex, call);
            }
        }

        private object dispatch(MethodInfo method, object[] args)
        {
            if (method.DeclaringType.IsInstanceOfType(_target))
                return method.Invoke(_target, args);

            var candidate = _target.GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name == method.Name && x.GetParameters().Length == args.Length);
            if (candidate == null)
                throw new MissingMethodException(_target.GetType().FullName, method.Name);

            var parameters = candidate.GetParameters();
            var actual = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                actual[i] = convert(args[i], parameters[i]);
            return candidate.Invoke(_target, actual);
        }

        private static object convert(object argument, ParameterInfo parameter)
        {
            if (argument is Missing)
                return parameter.HasDefaultValue ? parameter.DefaultValue : null;

            var type = parameter.ParameterType;
            if (argument == null || type.IsInstanceOfType(argument))
                return argument;
            if (type.IsEnum)
                return Enum.ToObject(type, argument);
            return argument is IConvertible ? Convert.ChangeType(argument, type) : argument;
        }
    }
}
