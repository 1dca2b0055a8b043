/*
 * Autofac module that registers the internal request manager as one shared
 * IProtobufApiRequestManager for the container.
 */
using Autofac;

namespace ZALVETIA.Common.Protobuf.Module
{
    public class ProtobufModule : global::Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ProtobufApiRequestManager>()
                .As<IProtobufApiRequestManager>()
                .SingleInstance();
        }
    }
}
