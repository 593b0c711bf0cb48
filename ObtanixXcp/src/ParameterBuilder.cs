/*
 * Builds the XCP versions of the data-access parameter objects. Each receives the given session
 * cast to Session, so a session of another type throws InvalidCastException. Basic and array
 * parameters are wrapped around a value cache for their descriptor.
 */
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Xcp
{
    class ParameterBuilder : IParameterBuilder
    {
        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return new BasicParameter(new BasicParameterValueCache((Session)session, descriptor), descriptor, paramDocument);
        }
		
		public IArrayParameter ArrayParameter(Obtanix.Sid.Descriptors.ParameterDescriptor descriptor, Obtanix.DataAccess.ISession session, Obtanix.DataAccess.IParameterDocument paramDocument)
		{
			return new ArrayParameter(new ArrayParameterValueCache((Session)session, descriptor), descriptor, paramDocument);
		}

        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session)
        {
            return new EventStatusParameter((Session)session, descriptor);
        }

        /// <summary>
        /// Lets callers check a session before using the builder methods, whose casts would
        /// otherwise throw.
        /// </summary>
        public bool IsCompatibleWithSession(ISession session)
        {
            return session is Session;
        }
    }
}
