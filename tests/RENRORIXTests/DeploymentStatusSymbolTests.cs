using System.Reflection;
using System.Runtime.CompilerServices;
using RENRORIX.RENRORIXDownload.Deployments;
using Xunit;
using State = RENRORIX.RENRORIXDownload.Deployments.Dsm.ProcessStateIDs;

namespace RENRORIX.Tests.RENRORIXTests
{
    public class DeploymentStatusSymbolTests
    {
        [Fact]
        public void FailedDownloadKeepsTheSymbolAtFailureUntilALaterCheckSucceeds()
        {
            // The symbol's own state mapping, fed the states the download state machine goes
            // through, remembering each as the symbol does; no window is needed for it.
            var type = typeof(GameMain).Assembly.GetType("RENRORIX.Menu.DeploymentStatusSymbol");
            object symbol = RuntimeHelpers.GetUninitializedObject(type);
            MethodInfo map = type.GetMethod("GetCorrespondingSymbolAnimation", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo last = type.GetField("_LastDeploymentState", BindingFlags.Instance | BindingFlags.NonPublic);
            string Show(State state)
            {
                string sequence = map.Invoke(symbol, new object[] { state }).ToString();
                last.SetValue(symbol, state);
                return sequence;
            }

            // A new deployment is translated, then a check with the server down keeps the last one.
            Assert.Equal("Translating", Show(State.HashSave));
            Assert.Equal("Success", Show(State.UpdateInterval));
            Assert.Equal("Failure", Show(State.FailedToRetrieveUpdatedDeployment));
            Assert.Equal("Failure", Show(State.UpdateInterval));
            // The next check that succeeds (unchanged) clears it.
            Assert.Equal("Translating", Show(State.ProcessDeployment));
            Assert.Equal("Success", Show(State.UpdateInterval));
        }
    }
}
