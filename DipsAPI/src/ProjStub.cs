/*
 * An empty protobuf contract that serves as the project type in ProtoReference handles.
 */
using AppAPI;

namespace DipsAPI;

[ProtoBuf.ProtoContract]
public class ProjStub
{
    
}
