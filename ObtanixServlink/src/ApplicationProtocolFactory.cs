using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Servlink.Parameter;
using Obtanix.Sid;

namespace Obtanix.Servlink
{
    /// <summary>
    /// Servlink's parameters, update groups and non-volatile save, chosen by the session's
    /// interface description.
    /// </summary>
    public sealed class ApplicationProtocolFactory : IApplicationProtocolFactory
    {
        private readonly ParameterBuilder _parameterBuilder = new ParameterBuilder();

        public IParameterBuilder ParameterBuilder { get { return _parameterBuilder; } }

        public bool IsCompatible(IProtocolProperties protocolProperties)
        {
            return protocolProperties == null;
        }

        public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, Action saveFinishedDelegate,
            SaveFailedDelegate saveFailedDelegate, DataAccess.ISession session, ISynchronizeInvoke synchronizeObject)
        {
            switch (session.SidDocument.NonVolatileProtocol)
            {
                case NonVolatileProtocolType.ServlinkSaveValues:
                    return new SaveValuesOperation(saveFinishedDelegate, reason => saveFailedDelegate(reason), (ISession)session);
                case NonVolatileProtocolType.NonVolatileGroup:
                    return new NonVolatileSave(((SidDocument)session.SidDocument).NonVolatileGroupSaveFunction, groupIds,
                        saveFinishedDelegate, saveFailedDelegate, paramDocument, synchronizeObject, session);
                default:
                    return NullSaveValuesOperation.CreateSaveValuesOperation(paramDocument, groupIds, saveFinishedDelegate, saveFailedDelegate, session, synchronizeObject);
            }
        }

        public IUpdateGroup CreateUpdateGroup(DataAccess.ISession session, int priority, Action<IUpdateGroup> updated)
        {
            return new Parameter.UpdateGroup((ISession)session, priority, updated);
        }
    }
}
