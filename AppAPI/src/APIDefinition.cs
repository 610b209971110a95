using ProtoBuf.Grpc.Configuration;
using ProtoBuf.Meta;

namespace AppAPI
{
    /// <summary>
    /// What an application offers over the API: its [Service] interfaces, and the pairs of a type
    /// without a contract of its own and the surrogate contract it crosses as. The surrogates are
    /// taken into the default protobuf model when the definition is made, so the files written
    /// with that model carry those types too.
    /// </summary>
    public sealed class APIDefinition
    {
        private static readonly object SurrogateGate = new object();
        private static readonly HashSet<Type> surrogated = new HashSet<Type>();

        public IReadOnlyList<Type> Services { get; }
        public IReadOnlyList<(Type Original, Type Surrogate)> Surrogates { get; }

        public APIDefinition(Type[] services, (Type, Type)[] surrogates)
        {
            foreach (var service in services)
            {
                if (!service.IsInterface || !Attribute.IsDefined(service, typeof(ServiceAttribute)))
                    throw new ArgumentException($"{service.FullName} is not a [Service] interface.", nameof(services));
            }
            Services = services.ToArray();
            Surrogates = surrogates.Select(p => (p.Item1, p.Item2)).ToArray();

            lock (SurrogateGate)
            {
                foreach (var (original, surrogate) in Surrogates)
                {
                    if (surrogated.Contains(original)) continue;
                    RuntimeTypeModel.Default.Add(original, false).SetSurrogate(surrogate);
                    surrogated.Add(original);
                }
            }
        }
    }
}
