/*
 * Reaches the internal TranslateDeploymentResources type of the download assembly by reflection
 * and calls two of its non-public instance methods. One must place a relative path in the content
 * store and an absolute http address outside it. The other builds the download address whose query
 * carries op=download and a JSON location holding the sign-in.
 */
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
            var type = typeof(AssetUrl).Assembly.GetType("RENRORIX.RENRORIXDownload.TranslateDeploymentResources");
            object translator = System.Activator.CreateInstance(type);
            MethodInfo check = type.GetMethod("IsInContentStore", BindingFlags.Instance | BindingFlags.NonPublic);

            // The second argument of each call is null.
            Assert.True((bool)check.Invoke(translator, new object[] { new DynamicUrl { Path = "content/tea.txt" }, null }));
            Assert.False((bool)check.Invoke(translator, new object[] { new DynamicUrl { Path = "http://127.0.0.1/content/tea.txt" }, null }));
        }

        [Fact]
        public void ARelativeAddressIsAskedOfTheResourceServerWithItsSignInIntact()
        {
            var type = typeof(AssetUrl).Assembly.GetType("RENRORIX.RENRORIXDownload.TranslateDeploymentResources");
            object translator = System.Activator.CreateInstance(type);
            MethodInfo address = type.GetMethod("GetContentStoreUrlPath", BindingFlags.Instance | BindingFlags.NonPublic);
            // A user name with an ampersand and a password with a plus sign check that both
            // survive the query's escaping and come back equal from the JSON.
            var url = new DynamicUrl { Path = "content/tea.txt", Username = "Tom & Jerry", Password = "pass+word" };

            // The download is made from this address; its location value is what the server reads.
            var sent = new DynamicUrl((string)address.Invoke(translator, new object[] { url, null }));
            Assert.Equal("download", sent.Query["op"].Value(null));
            var location = Newtonsoft.Json.Linq.JObject.Parse(sent.Query["location"].Value(null));

            Assert.Equal("Tom & Jerry", (string)location["property_userName"]);
            Assert.Equal(url.Password, (string)location["property_password"]);
        }
    }
}
