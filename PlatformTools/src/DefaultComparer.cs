/*
 * Adapts a Comparison<T> delegate into a Comparer<T> so it can be passed where a comparer object
 * is required; the delegate must not be null.
 */
using System;
using System.Collections.Generic;

namespace PlatformTools {
    public sealed class DefaultComparer<T> : Comparer<T> {
        private readonly Comparison<T> callback;

        public DefaultComparer(Comparison<T> callback) {
            if (callback == null)
                throw new ArgumentNullException("callback");
            this.callback = callback;
        }

        public override int Compare(T x, T y) {
            return callback(x, y);
        }
    }
}
