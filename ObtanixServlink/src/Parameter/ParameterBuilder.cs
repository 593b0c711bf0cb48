/*
 * Creates parameter objects for a session by pairing each descriptor with a matching value cache
 * and, for basic parameters, a write operation. The session is cast to this library's session
 * types, so IsCompatibleWithSession tells callers whether this builder can serve a given session.
 * The write operation depends on the SID document's non-volatile protocol. Settings under the
 * Service protocol go through a prepare step unless a function descriptor names them.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
    internal sealed class ParameterBuilder : IParameterBuilder
    {
        public IBasicParameter Parameter(ParameterDescriptor descriptor, DataAccess.ISession session, IParameterDocument paramDocument)
        {
            return new BasicParameter(new BasicParameterValueCache(session, descriptor, CreateWriteOperation(descriptor, (ISession)session, paramDocument)), descriptor, paramDocument);
        }

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, DataAccess.ISession session, IParameterDocument paramDocument)
        {
            // This is an exact type check, so a descriptor whose type only derives from
            // ArrayDescriptor skips this branch and gets the multi-parameter cache instead.
            if (descriptor.DataTypeDescriptor.GetType() == typeof(ArrayDescriptor))
            {
                return new ArrayParameter(new ArrayParameterValueCache((ISession) session, descriptor), descriptor, paramDocument);
            }
            return new ArrayParameter(new MultiParameterArrayParameterValueCache((ISession) session, paramDocument, descriptor), descriptor, paramDocument);
        }

        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, DataAccess.ISession session)
        {
            return new EventStatusParameter((Session) session, descriptor);
        }

        public ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, DataAccess.ISession session, IParameterDocument paramDocument)
        {
            return new LogicManagerParameter(new LogicManagerParameterValueCache((ISession) session, descriptor), descriptor, paramDocument.ParameterWriteScheduler);
        }

        public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, DataAccess.ISession session, IParameterDocument paramDocument)
        {
            return new StructureParameter(new StructureParameterValueCache((ISession)session, descriptor), descriptor, paramDocument.ParameterWriteScheduler);
        }

        public bool IsCompatibleWithSession(DataAccess.ISession session)
        {
            return session is Session;
        }

        private IWriteOperation CreateWriteOperation(ParameterDescriptor pd, ISession session, IParameterDocument paramDocument)
        {
            // A direct write is used whenever the protocol is not Service or the parameter is not
            // a setting, so only settings under Service reach the search below.
            if (session.SidDocument.NonVolatileProtocol != NonVolatileProtocolType.Service || !pd.IsSetting)
            {
                return new ServlinkWriteOperation(pd, session);
            }
            // A setting named as a function's invoke parameter, or as one of a
            // FunctionDescriptor's own parameters, is written directly. The first match ends the
            // search.
            foreach (IFunctionDescriptor descriptor in session.SidDocument.FunctionDescriptors.Values)
            {
                if (descriptor.InvokeParameterDescriptor.Name.Equals(pd.Name))
                {
                    return new ServlinkWriteOperation(pd, session);
                }
                if (descriptor is FunctionDescriptor)
                {
                    foreach (ParameterDescriptor parameterDescriptor in ((FunctionDescriptor) descriptor).ParameterDescriptors)
                    {
                        if (parameterDescriptor.Name.Equals(pd.Name))
                        {
                            return new ServlinkWriteOperation(pd, session);
                        }
                    }
                }
            }
            // Settings that no function descriptor refers to get PrepareWriteOperation, the only
            // write operation that also receives the parameter document.
            return new PrepareWriteOperation(pd, session, paramDocument);
        }
    }
}
