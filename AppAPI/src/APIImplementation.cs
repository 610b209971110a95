using System.Net;
using System.Reflection;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ProtoBuf.Grpc.Server;

namespace AppAPI
{
    /// <summary>
    /// The scripting server: hosts the implementations of an API definition's [Service] interfaces
    /// over gRPC (protobuf-net code-first), on 127.0.0.1 only. A service interface deriving from
    /// IReferenceAccessor is answered by the server itself from the references of this process.
    /// </summary>
    public sealed class APIImplementation
    {
        private readonly List<(Type Service, object Implementation)> services = new();
        private WebApplication? app;
        private int port;

        /// <summary>
        /// Each service interface of the definition is hosted by the first of the given objects
        /// implementing it. A service that none implements is not hosted: its calls are answered
        /// with gRPC's Unimplemented status.
        /// </summary>
        public APIImplementation(APIDefinition definition, params object[] implementations)
        {
            foreach (var service in definition.Services)
            {
                object? implementation = typeof(IReferenceAccessor).IsAssignableFrom(service)
                    ? ReferenceAccessorProxy.CreateFor(service)
                    : implementations.FirstOrDefault(service.IsInstanceOfType);
                if (implementation is not null)
                    services.Add((service, implementation));
            }
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 at the given port, or at a free port the system chooses
        /// when port is 0 (GetPort then tells which). With runInBackground false the call returns
        /// only when the server has stopped.
        /// </summary>
        public void StartServer(int port, bool runInBackground)
        {
            if (app is not null)
                throw new InvalidOperationException("The server is already running.");

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options =>
                options.Listen(IPAddress.Loopback, port, listen => listen.Protocols = HttpProtocols.Http2));
            builder.Services.AddCodeFirstGrpc(options => options.Interceptors.Add<NullAsEmptyMessage>());
            foreach (var (service, implementation) in services)
                builder.Services.AddSingleton(service, implementation);

            var built = builder.Build();
            var mapService = typeof(GrpcEndpointRouteBuilderExtensions).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Single(m => m.Name == nameof(GrpcEndpointRouteBuilderExtensions.MapGrpcService) && m.IsGenericMethodDefinition && m.GetParameters().Length == 1);
            foreach (var (service, _) in services)
                mapService.MakeGenericMethod(service).Invoke(null, new object[] { built });

            app = built;
            built.StartAsync().GetAwaiter().GetResult();

            var addresses = built.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses;
            var address = addresses?.FirstOrDefault();
            this.port = address is null ? port : new Uri(address).Port;

            if (!runInBackground)
                built.WaitForShutdown();
        }

        public int GetPort() => port;

        /// <summary>
        /// Stops the server if it runs; does nothing otherwise. The server's stop and dispose run
        /// on the thread pool: their continuations would otherwise be posted to the caller's
        /// context, which on the UI thread cannot run them while this call waits.
        /// </summary>
        public void StopServer()
        {
            var running = app;
            app = null;
            if (running is null) return;
            try
            {
                Task.Run(() => running.StopAsync()).GetAwaiter().GetResult();
            }
            finally
            {
                Task.Run(() => running.DisposeAsync().AsTask()).GetAwaiter().GetResult();
                port = 0;
            }
        }

        /// <summary>
        /// A service method answers null for "none" (e.g. a view without an active filter); gRPC
        /// cannot send a null message, so the client gets the empty message instead.
        /// </summary>
        private sealed class NullAsEmptyMessage : Interceptor
        {
            public override async Task<TResponse> UnaryServerHandler<TRequest, TResponse>(TRequest request, ServerCallContext context, UnaryServerMethod<TRequest, TResponse> continuation) =>
                await continuation(request, context) ?? ProtoBuf.Serializer.Deserialize<TResponse>(Stream.Null);
        }

        /// <summary>
        /// Implements a reference accessor interface: each of its methods takes a ReferenceID and
        /// answers the object of this process with that ID, packed in an AnyHelper.
        /// </summary>
        public class ReferenceAccessorProxy : DispatchProxy
        {
            internal static object CreateFor(Type accessor)
            {
                var create = typeof(DispatchProxy).GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Single(m => m.Name == nameof(DispatchProxy.Create) && m.IsGenericMethodDefinition && m.GetGenericArguments().Length == 2);
                return create.MakeGenericMethod(accessor, typeof(ReferenceAccessorProxy)).Invoke(null, null)!;
            }

            protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
            {
                var id = args?.OfType<ReferenceID>().FirstOrDefault()
                    ?? throw new NotSupportedException($"{targetMethod?.Name} takes no ReferenceID.");
                var cell = ReferenceRegistry.Find(id);
                if (cell is null)
                    throw new KeyNotFoundException($"No object has the ID {id.ID}.");
                var result = AnyHelper.Pack(cell.Value);

                var returnType = targetMethod!.ReturnType;
                if (returnType == typeof(ValueTask<AnyHelper>)) return new ValueTask<AnyHelper>(result);
                if (returnType == typeof(Task<AnyHelper>)) return Task.FromResult(result);
                if (returnType == typeof(AnyHelper)) return result;
                throw new NotSupportedException($"{targetMethod.Name} does not answer an AnyHelper.");
            }
        }
    }
}
