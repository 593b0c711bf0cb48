using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace ObtanixDataAccess.Tests
{
    /// <summary>
    /// A device cache whose writes stay pending until the test finishes them.
    /// </summary>
    internal sealed class FakeCache : BasicParameterValueCache
    {
        public TextValue Writing;

        public FakeCache(ParameterDescriptor descriptor) : base(null, descriptor) { }

        public override IBasicParameterValueCache Clone() { return new FakeCache(Descriptor); }
        public override void UpdateValue(int priority) { }
        public override void AbortReadRequest() { }
        public override bool IsWriting { get { return Writing != null; } }
        protected override void BeginWrite(TextValue value, int priority, object writeLock = null) { Writing = value; }
        protected override void AbortWrite() { Writing = null; }

        public void FinishWrite(bool didSucceed)
        {
            TextValue written = Writing;
            Writing = null;
            WriteOperationFinished(didSucceed, didSucceed ? written : null);
        }
    }

    internal sealed class FakeBuilder : IParameterBuilder
    {
        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return new BasicParameter(new FakeCache(descriptor), descriptor, paramDocument);
        }

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument) { return null; }
        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session) { return null; }
        public bool IsCompatibleWithSession(ISession session) { return true; }
    }
}
