using System.Reflection;
using ContentManager.DataModel;
using RENRORIX.RENRORIXDownload;
using Xunit;

namespace RENRORIX.Tests.RENRORIXDownloadTests
{
    public class ContentStoreTests
    {
        [Fact]
        public void ARelativeAddressIsInTheContentStore()
        {
            // The type and its IsInContentStore method are not public, so they are reached by name
            // through reflection. A rename breaks this only at run time.
            var type = typeof(AssetUrl).Assembly.GetType("RENRORIX.RENRORIXDownload.TranslateDeploymentResources");
            object translator = System.Activator.CreateInstance(type);
            MethodInfo check = type.GetMethod("IsInContentStore", BindingFlags.Instance | BindingFlags.NonPublic);

            // A relative path counts as in the content store; an http address with a host does
            // not.
            Assert.True((bool)check.Invoke(translator, new object[] { new DynamicUrl { Path = "content/tea.txt" }, null }));
            Assert.False((bool)check.Invoke(translator, new object[] { new DynamicUrl { Path = "http://127.0.0.1/content/tea.txt" }, null }));
        }
    }
}
