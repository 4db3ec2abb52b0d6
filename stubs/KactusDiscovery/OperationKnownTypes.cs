// Part of the stand-in channel helper, used by the stand-in server too: Mono's WCF builds each
// operation's serializer without the operation's [ServiceKnownType] types, so an object[] sent or
// returned as object fails to serialize. This behavior passes them in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    public class OperationKnownTypes : DataContractSerializerOperationBehavior
    {
        private readonly Type[] tipos;

        private OperationKnownTypes(OperationDescription operation, Type[] tipos) : base(operation)
        {
            this.tipos = tipos;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(tipos).ToList());
        }

        /// <summary>
        /// Replaces the serializer behavior of every operation of the contract.
        /// </summary>
        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                Type[] tipos = operation.SyncMethod.GetCustomAttributes(typeof(ServiceKnownTypeAttribute), false)
                    .Cast<ServiceKnownTypeAttribute>().Select(a => a.Type).ToArray();
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new OperationKnownTypes(operation, tipos));
            }
        }
    }
}
