using System;
using System.Collections.Generic;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// Hands out the default value of each model type from the helper registered for that type;
    /// every call builds the value anew, so callers may change what they get.
    /// </summary>
    public class DefaultFactory
    {
        private readonly Dictionary<Type, DefaultHelper> helpers = new();

        /// <summary>
        /// A later helper for the same type replaces an earlier one.
        /// </summary>
        public DefaultFactory(params DefaultHelper[] helpers)
        {
            foreach (var helper in helpers)
            {
                this.helpers[helper.ValueType] = helper;
            }
        }

        /// <summary>
        /// Throws when no helper was registered for T.
        /// </summary>
        public T GetDefault<T>()
        {
            if (helpers.TryGetValue(typeof(T), out var helper))
            {
                return ((DefaultHelper<T>)helper).Create();
            }
            throw new InvalidOperationException($"No default is registered for {typeof(T).Name}.");
        }

        public abstract class DefaultHelper
        {
            internal abstract Type ValueType { get; }
        }

        public class DefaultHelper<T> : DefaultHelper
        {
            private readonly Func<T> create;

            public DefaultHelper(Func<T> create)
            {
                this.create = create;
            }

            internal override Type ValueType => typeof(T);

            public T Create() => create();
        }
    }
}
