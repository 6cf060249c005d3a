using System.Runtime.CompilerServices;
using System.Threading;

namespace Utils
{
    /// <summary>
    /// Remembers a cancellation token per object, so long-running helpers can check for a cancel
    /// without passing the token through every call.
    /// </summary>
    public static class CancellationRaiser
    {
        private static readonly ConditionalWeakTable<object, StrongBox<CancellationToken>> Tokens =
            new ConditionalWeakTable<object, StrongBox<CancellationToken>>();

        public static T WithCancellation<T>(this T target, CancellationToken token)
        {
            lock (Tokens)
            {
                Tokens.Remove(target);
                Tokens.Add(target, new StrongBox<CancellationToken>(token));
            }
            return target;
        }

        /// <summary>
        /// Throws OperationCanceledException once the object's token is cancelled; an object with
        /// no token never throws.
        /// </summary>
        public static void MayBeAborted(object target)
        {
            StrongBox<CancellationToken> box;
            lock (Tokens)
            {
                Tokens.TryGetValue(target, out box);
            }
            box?.Value.ThrowIfCancellationRequested();
        }

        public static void PopulateCancellationToken(object from, object to)
        {
            StrongBox<CancellationToken> box;
            lock (Tokens)
            {
                Tokens.TryGetValue(from, out box);
            }
            if (box != null)
            {
                to.WithCancellation(box.Value);
            }
        }
    }
}
