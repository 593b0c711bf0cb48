/*
 * Checks how ShutdownOperation maps a Shutdown reply onto its finished or failed callback. SetUp
 * intercepts construction of the Shutdown request to capture its completion delegate, then builds
 * the operation on a fake session, which sends that request. Each test sets the IsSupported,
 * IsSecurityLockout and DidSucceed flags on a fake reply, invokes the captured delegate with it,
 * and asserts that exactly one callback fired. TearDown verifies the mocked constructor was called
 * and clears the flags.
 */
using NUnit.Framework;
using TypeMock;
using TypeMock.ArrangeActAssert;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Servlink.Request.Programming;

namespace Obtanix.Servlink.Parameter
{
    [TestFixture]
    public class ShutdownOperationTest
    {
        private bool _shutdownFinished;
        private bool _shutdownFailed;
        private Request.Request.FinishedDelegate _shutdownRequestFinished;
        private ShutdownOperation _shutdownOperation;
        private Mock<Shutdown> _shutDownMock;
        private Request.Request _result;

        [SetUp()]
        public void SetUp()
        {
            _shutdownRequestFinished = null;
            _shutDownMock = MockManager.Mock<Shutdown>();
            // The checker stores the delegate passed to the Shutdown constructor and accepts the
            // call only when it is a FinishedDelegate, so the test can later play the device
            // reply.
            _shutDownMock.ExpectConstructor().Args(
                new ParameterCheckerEx(args =>
                                           {
                                               _shutdownRequestFinished =
                                                   args.ArgumentValue as Request.Request.FinishedDelegate;
                                               return _shutdownRequestFinished != null;
                                           }));

            _result = Isolate.Fake.Instance<Request.Request>();
            _shutdownOperation = new ShutdownOperation(ShutdownFinished, ShutdownFailed, Isolate.Fake.Instance<ISession>());
        }

        [TearDown]
        public void TearDown()
        {
            // SetUp does not reset the callback flags, so they are cleared here to keep one test's
            // result from leaking into the next.
            MockManager.Verify();
            _shutdownFinished = false;
            _shutdownFailed = false;
        }

        [Test]
        public void NotSupported()
        {
            // An unsupported reply counts as finished even though DidSucceed is false, because
            // ReplyReceived checks IsSupported first.
            VerifyShutdownOperation(false, false, false, true);
        }

        [Test]
        public void SecurityLockOut()
        {
            // Lockout is tested before DidSucceed, so this failure comes from the lockout branch.
            VerifyShutdownOperation(true, true, false, false);
        }

        [Test]
        public void Failed()
        {
            VerifyShutdownOperation(true, false, false, false);
        }

        [Test]
        public void Succeeded()
        {
            VerifyShutdownOperation(true, false, true, true);
        }

        private void VerifyShutdownOperation(bool resultSupported, bool resultSecurityLockout, bool resultSucceeded, bool expectFinish)
        {
            Isolate.WhenCalled(() => _result.IsSupported).WillReturn(resultSupported);
            Isolate.WhenCalled(() => _result.IsSecurityLockout).WillReturn(resultSecurityLockout);
            Isolate.WhenCalled(() => _result.DidSucceed).WillReturn(resultSucceeded);

            SignalShutdownRequestFinished();

            Assert.AreEqual(expectFinish, _shutdownFinished, "Unexpected ShutdownFinished value.");
            // Exactly one callback must fire: expectFinish true requires finished set and failed
            // unset.
            Assert.AreEqual(!expectFinish, _shutdownFailed, "Unexpected ShutdownFailed value.");
        }

        private void SignalShutdownRequestFinished()
        {
            Assert.NotNull(_shutdownRequestFinished, "Shutdown was not created and executed.");
            _shutdownRequestFinished(_result);
        }

        private void ShutdownFinished()
        {
            _shutdownFinished = true;
        }

        private void ShutdownFailed(string failureMessage)
        {
            _shutdownFailed = true;
        }
    }
}
