/*
 * Forwards to AabbProtobufRegistration.EnsureRegistered, to be called before protobuf cloning of
 * DFN models.
 */
using DipsAPI.CoreTypes;
using LDViewport;
using ProtoBuf.Meta;

namespace DipsAPI.DipsModel;

public static class DFNModelProtobuf
{
    public static void EnsureRegisteredForCloning()
    {
        AabbProtobufRegistration.EnsureRegistered();
    }
}
