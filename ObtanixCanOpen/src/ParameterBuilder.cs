/*
 * Creates the parameter objects for a session and binds each to that session. Basic, logic manager
 * and structure parameters are wrapped around a value cache for the descriptor, and the last two
 * are also given the document's write scheduler.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.CanOpen
{
    internal class ParameterBuilder : IParameterBuilder
    {
        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            // Casts the session to Session, which throws InvalidCastException for other session
            // types; IsCompatibleWithSession reports whether that cast will succeed.
            return new BasicParameter(new BasicParameterValueCache((Session) session, descriptor), descriptor, paramDocument);
        }


        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            throw new Exception("The method or operation is not implemented.");
        }


        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session)
        {
            // Event status parameters get the session directly, with no value cache or document.
            return new EventStatusParameter((Session) session, descriptor);
        }


        public ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return new LogicManagerParameter(new LogicManagerParameterValueCache((Session) session, descriptor), descriptor, paramDocument.ParameterWriteScheduler);
        }


        public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return new StructureParameter(new StructureParameterValueCache((Session) session, descriptor), descriptor, paramDocument.ParameterWriteScheduler);
        }


        #region IParameterBuilder Members


        public bool IsCompatibleWithSession(ISession session)
        {
            // True only for Session instances, including subclasses; false for null.
            return session is Session;
        }

        #endregion
    }
}
